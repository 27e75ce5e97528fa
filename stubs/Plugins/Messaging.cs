// Stand-in for Plugin.Messaging (Xam.Plugins.Messaging): the phone's email app. Sending an email prints
// the composed message on the device's output.
using System;
using System.Collections.Generic;
using System.Text;

namespace Plugin.Messaging
{
    /// <summary>
    /// An email is built through EmailMessageBuilder and handed to EmailTask, whose CanSendEmail
    /// and CanSendEmailBodyAsHtml are fixed at true in this stub, where the plugin asks the device
    /// whether an app can send email.
    /// </summary>
    public interface IEmailMessage
    {
        List<string> Recipients { get; }
        string Subject { get; }
        string Message { get; }
        bool IsHtml { get; }
    }

    public class EmailMessage : IEmailMessage
    {
        public List<string> Recipients { get; } = new List<string>();
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IsHtml { get; set; }
    }

    public class EmailMessageBuilder
    {
        readonly EmailMessage email = new EmailMessage();

        public EmailMessageBuilder To(string to)
        {
            if (!string.IsNullOrWhiteSpace(to)) email.Recipients.Add(to);
            return this;
        }

        public EmailMessageBuilder Subject(string subject)
        {
            email.Subject = subject ?? string.Empty;
            return this;
        }

        public EmailMessageBuilder BodyAsHtml(string htmlBody)
        {
            email.Message = htmlBody ?? string.Empty;
            email.IsHtml = true;
            return this;
        }

        public IEmailMessage Build() => email;
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        bool CanSendEmailBodyAsHtml { get; }
        void SendEmail(IEmailMessage email);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    public static class CrossMessaging
    {
        static readonly Lazy<IMessaging> implementation = new Lazy<IMessaging>(() => new MessagingImplementation());
        public static IMessaging Current => implementation.Value;
    }

    public class MessagingImplementation : IMessaging
    {
        public IEmailTask EmailMessenger { get; } = new EmailTask();
    }

    /// <summary>The device's email app: it takes rich (HTML) bodies and shows the composed email by printing it.</summary>
    public class EmailTask : IEmailTask
    {
        public bool CanSendEmail => true;
        public bool CanSendEmailBodyAsHtml => true;

        public void SendEmail(IEmailMessage email)
        {
            if (email == null) throw new ArgumentNullException(nameof(email));
            var text = new StringBuilder();
            text.AppendLine("[email] compose");
            text.AppendLine("  To: " + string.Join(", ", email.Recipients));
            text.AppendLine("  Subject: " + email.Subject);
            text.AppendLine("  Body" + (email.IsHtml ? " (html)" : "") + ":");
            foreach (var line in (email.Message ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
                text.AppendLine("    " + line);
            Console.Write(text.ToString());
        }
    }
}
