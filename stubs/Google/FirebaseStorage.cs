// Stands in for Firebase Storage (Firebase.Storage): files are served from the "storage" folder in the app
// data folder (for example storage/ticker/ticker.json, storage/ticker/images/1.jpg), else from the bucket's
// shipped contents (firebase-storage/ beside this assembly: a few stories for the ticker). DownloadUrl gives
// a file:// address for a file that is there and fails with "Object does not exist at location." otherwise.
using System;
using System.IO;
using System.Linq;
using Google.Services;

namespace Firebase.Storage
{
    public class FirebaseStorage : Java.Lang.Object
    {
        static readonly FirebaseStorage instance = new FirebaseStorage();

        public static FirebaseStorage Instance => instance;

        public StorageReference Reference => new StorageReference(string.Empty);
    }

    public class StorageReference : Java.Lang.Object
    {
        internal StorageReference(string path) { Path = path; }

        public string Path { get; }

        public StorageReference Child(string pathString)
        {
            var parts = (Path + "/" + pathString).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return new StorageReference(string.Join("/", parts));
        }

        public Android.Gms.Tasks.Task DownloadUrl
        {
            get
            {
                var shipped = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(StorageReference).Assembly.Location), "firebase-storage");
                foreach (var folder in new[] { System.IO.Path.Combine(DeviceServices.DataFolder, "storage"), shipped })
                {
                    var file = System.IO.Path.Combine(new[] { folder }.Concat(Path.Split('/')).ToArray());
                    if (Path.Length > 0 && File.Exists(file))
                        return Android.Gms.Tasks.Task.FromResult(new Java.Lang.String(new Uri(file).AbsoluteUri));
                }
                return Android.Gms.Tasks.Task.FromException(new StorageException("Object does not exist at location."));
            }
        }

        public override string ToString() => "gs://bridavel/" + Path;
    }

    public class StorageException : FirebaseException
    {
        public StorageException(string message) : base(message) { }
    }
}
