/*
 * Serializes three client protocol messages to JSON and prints them. It then prints each sample
 * WebAppError as its code in eight hex digits, followed by its inner exception's type name and its
 * message.
 */
using System;
using System.Text.Json;
using Proxy.WebApps.ClientSDK.WebApps;

/// <summary>Prints the web-apps client protocol's messages as they go on the wire, and its errors.</summary>
public static class Program
{
    public static void Main()
    {
        Console.WriteLine(JsonSerializer.Serialize(new CPReqStart(2)));
        Console.WriteLine(JsonSerializer.Serialize(new CPConnectionState((int)ConnectionState.ConnectFailed, 5, "Access denied")));
        Console.WriteLine(JsonSerializer.Serialize(new CPFYIError(7, "Application not found")));

        // The hex literal exceeds int.MaxValue, so it needs an unchecked cast; when an error has
        // no inner exception, its type name prints as empty.
        foreach (var error in new[] { new WebAppError(new SessionException("The session ended.")), new WebAppError(new SessionProtocolException("Unexpected message.")),
                                      new WebAppError(new UnauthorizedAccessException()), new WebAppError(unchecked((int)0x80070005)) })
            Console.WriteLine("0x" + error.ErrorCode.ToString("x8") + " " + error.InnerException?.GetType().Name + ": " + error.ErrorMessage);
    }
}
