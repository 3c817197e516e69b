/*
 * Writes a MailMessage to a file as raw message text, optionally starting with an "X-Unsent: 1"
 * header line. Where the runtime has the internal MailWriter type, reflection builds one over the
 * file stream and has the message write itself through MailMessage's non-public Send. Otherwise an
 * SmtpClient drops the message into a new temporary pickup folder and that file is copied in. The
 * target file is created or truncated either way.
 */
using System;
using System.Net.Mail;
using System.IO;
using System.Reflection;
using System.Text;

namespace Act4QuoteWeb
{
    static class MailUtility
    {
        public static void Save(this MailMessage message, string filename, bool addUnsentHeader = true)
        {  //Boolean to check for Header creation
            using (var filestream = File.Open(filename, FileMode.Create))
            {
                if (addUnsentHeader)
                {
                    // The writer is not disposed, so the file stream stays open for the message
                    // that follows; writing a byte array adds no length prefix.
                    var binaryWriter = new BinaryWriter(filestream);
                    binaryWriter.Write(Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }
                // Internal types and members are looked up by name, so a runtime without them
                // takes the pickup-folder branch or fails at these calls.
                var assembly = typeof(SmtpClient).Assembly;
                var mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");
                if (mailWriterType == null)
                {
                    // Mono has no MailWriter: SmtpClient's pickup folder writes the same message
                    // by public API, and that file is copied in after the header.
                    string pickup = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(pickup);
                    new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickup }.Send(message);
                    // The pickup folder is new and empty, so its only file is the message just
                    // sent.
                    using (var written = File.OpenRead(Directory.GetFiles(pickup)[0]))
                        written.CopyTo(filestream);
                    Directory.Delete(pickup, true);
                    return;
                }

                // Non-public instance constructor taking one Stream, given the already-open file
                // stream.
                var mailWriterContructor = mailWriterType.GetConstructor(
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new[] { typeof(Stream) },
                    null);

                var mailWriter = mailWriterContructor.Invoke(new object[] { filestream });

                var sendMethod = typeof(MailMessage).GetMethod(
                    "Send",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                // The two booleans are passed to the internal Send exactly as shown.
                sendMethod.Invoke(
                    message,
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new[] { mailWriter, true, true },
                    null);

                var closeMethod = mailWriter.GetType().GetMethod(
                    "Close",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                // The writer is closed inside the using block, before the file stream itself is
                // disposed.
                closeMethod.Invoke(
                    mailWriter,
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new object[] { },
                    null);
            }
        }
    }
}
