// Stand-in for the Android share plug-in's Java class SendMessage (reached through the engine's
// AndroidJavaObject by the class name's last segment): instead of an e-mail intent, the attachment
// is written to an "outbox" folder under Application.persistentDataPath and the subject printed.
using System;
using System.IO;
using UnityEngine;

public class SendMessage
{
    public void PrepareMessage(object activity, string subject, string body, byte[] attachment, string mimeType, string fileName)
    {
        string outbox = Path.Combine(Application.persistentDataPath, "outbox");
        Directory.CreateDirectory(outbox);
        string path = Path.Combine(outbox, fileName);
        File.WriteAllBytes(path, attachment);
        Console.WriteLine("[share] \"" + subject + "\" with " + mimeType + " attachment " + path);
    }
}
