/*
 * Holds a social login response and exposes one identifier taken from whichever of its two id
 * fields is filled.
 */
using System;

public class SocialLoginResult
{
    public Message Message
    {
        get;
        set;
    }
}    

public class Message
{
    public String SocialId
    {
        get
        {
            // A non-empty Sub always wins; a null or empty Sub falls back to Id, which may itself
            // be null.
            return string.IsNullOrEmpty(Sub) ? Id : Sub;
        }
    }

    public String Email
    {
        get;
        set;
    }

    public String Sub
    {
        get;
        set;
    }

    public String Id
    {
        get;
        set;
    }
}
