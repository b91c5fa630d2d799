// Stand-in for Microsoft.WindowsMobile.PocketOutlook (SMS sending on Windows Mobile).
// The phone's SMS is emulated: Send() records each sent message by appending one line
// "<recipients>\t<body>" (recipients comma separated) to "sent_sms.txt" in the working directory.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// A message address.
    /// </summary>
    public class Recipient
    {
        private string address;

        public Recipient(string address)
        {
            this.address = address;
        }

        public string Address
        {
            get { return address; }
        }
    }

    /// <summary>
    /// The recipients a message goes to.
    /// </summary>
    public class RecipientCollection
    {
        private List<Recipient> recipients = new List<Recipient>();

        public void Add(Recipient recipient)
        {
            recipients.Add(recipient);
        }

        /// <summary>
        /// The addresses, comma separated, as written to the sent log.
        /// </summary>
        public override string ToString()
        {
            string[] addresses = new string[recipients.Count];
            for (int i = 0; i < recipients.Count; i++)
            {
                addresses[i] = recipients[i].Address;
            }
            return string.Join(",", addresses);
        }
    }

    /// <summary>
    /// Base of the messages the phone sends and receives.
    /// </summary>
    public abstract class Message
    {
    }

    /// <summary>
    /// A text message.
    /// </summary>
    public class SmsMessage : Message
    {
        /// <summary>
        /// Log of sent messages, in the working directory.
        /// </summary>
        public const string SENT_LOG = "sent_sms.txt";

        private static object sendLock = new object();

        private string body = "";
        private RecipientCollection to = new RecipientCollection();
        private bool requestDeliveryReport;

        public SmsMessage()
        {
        }

        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        public RecipientCollection To
        {
            get { return to; }
        }

        public bool RequestDeliveryReport
        {
            get { return requestDeliveryReport; }
            set { requestDeliveryReport = value; }
        }

        /// <summary>
        /// Sends the message: appends "recipients TAB body" as one line to the sent log. Throws
        /// IOException when the log cannot be written, as a failed send does.
        /// </summary>
        public void Send()
        {
            lock (sendLock)
            {
                File.AppendAllText(SENT_LOG, to.ToString() + "\t" + body + "\n");
            }
        }
    }
}
