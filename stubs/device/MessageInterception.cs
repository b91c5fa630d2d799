// Stand-in for Microsoft.WindowsMobile.PocketOutlook.MessageInterception (incoming SMS
// interception on Windows Mobile). Incoming messages reach the live interceptors in two ways:
// MessageInterceptor.deliver(body) called in-process, or a text file dropped into the folder
// "sms_inbox" in the working directory (one message per file, the file text is the body). A
// background thread started by the first interceptor polls that folder every second while an
// interceptor is live, delivers each file in name order and deletes it. Application launcher
// registrations last for the life of the process only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
    public enum InterceptionAction
    {
        Notify,
        NotifyAndDelete
    }

    public enum MessageProperty
    {
        Body
    }

    public enum MessagePropertyComparisonType
    {
        StartsWith
    }

    /// <summary>
    /// Which messages an interceptor receives. Body and StartsWith are the only property and
    /// comparison here.
    /// </summary>
    public class MessageCondition
    {
        private string comparisonValue;
        private bool caseSensitive;

        public MessageCondition(MessageProperty property, MessagePropertyComparisonType comparisonType, string comparisonValue, bool caseSensitive)
        {
            this.comparisonValue = comparisonValue;
            this.caseSensitive = caseSensitive;
        }

        /// <summary>
        /// True when the message body starts with the value.
        /// </summary>
        public bool matches(SmsMessage message)
        {
            return message.Body.StartsWith(comparisonValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public class MessageInterceptorEventArgs : EventArgs
    {
        private Message message;

        public MessageInterceptorEventArgs(Message message)
        {
            this.message = message;
        }

        public Message Message
        {
            get { return message; }
        }
    }

    public delegate void MessageInterceptorEventHandler(object sender, MessageInterceptorEventArgs e);

    /// <summary>
    /// Receives the incoming messages that match its condition (all messages when it has none).
    /// </summary>
    public class MessageInterceptor : IDisposable
    {
        /// <summary>
        /// Folder polled for incoming messages, in the working directory.
        /// </summary>
        public const string INBOX_DIR = "sms_inbox";

        private const int POLL_INTERVAL_MS = 1000;

        private static object sync = new object();
        private static List<MessageInterceptor> live = new List<MessageInterceptor>();
        private static Dictionary<string, MessageCondition> launchers = new Dictionary<string, MessageCondition>();
        private static Thread inboxThread;

        private MessageCondition condition;

        public event MessageInterceptorEventHandler MessageReceived;

        /// <summary>
        /// Whether an application launcher is registered under this id.
        /// </summary>
        public static bool IsApplicationLauncherEnabled(string applicationLauncherId)
        {
            lock (sync)
            {
                return launchers.ContainsKey(applicationLauncherId);
            }
        }

        /// <summary>
        /// Attaches to the launcher registered under this id and takes its condition.
        /// </summary>
        public MessageInterceptor(string applicationLauncherId)
        {
            lock (sync)
            {
                launchers.TryGetValue(applicationLauncherId, out condition);
            }
            register();
        }

        /// <summary>
        /// The action does not matter here (every delivered message leaves the inbox), and
        /// MessageReceived is raised on the delivering thread whatever useFormThread says.
        /// </summary>
        public MessageInterceptor(InterceptionAction interceptionAction, bool useFormThread)
        {
            register();
        }

        public MessageCondition MessageCondition
        {
            get { return condition; }
            set { condition = value; }
        }

        /// <summary>
        /// Registers a launcher under this id with this interceptor's condition.
        /// </summary>
        public void EnableApplicationLauncher(string applicationLauncherId)
        {
            lock (sync)
            {
                launchers[applicationLauncherId] = condition;
            }
        }

        /// <summary>
        /// Removes the launcher registrations that carry this interceptor's condition.
        /// </summary>
        public void DisableApplicationLauncher()
        {
            lock (sync)
            {
                List<string> ids = new List<string>();
                foreach (KeyValuePair<string, MessageCondition> launcher in launchers)
                {
                    if (launcher.Value == condition)
                    {
                        ids.Add(launcher.Key);
                    }
                }
                foreach (string id in ids)
                {
                    launchers.Remove(id);
                }
            }
        }

        /// <summary>
        /// Stops receiving messages.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                live.Remove(this);
            }
        }

        /// <summary>
        /// An incoming message with this body: raises MessageReceived on every live interceptor
        /// whose condition matches. Returns how many interceptors received it.
        /// </summary>
        public static int deliver(string body)
        {
            SmsMessage message = new SmsMessage();
            message.Body = body;
            MessageInterceptorEventArgs args = new MessageInterceptorEventArgs(message);
            List<MessageInterceptor> receivers = new List<MessageInterceptor>();
            lock (sync)
            {
                foreach (MessageInterceptor interceptor in live)
                {
                    if (interceptor.condition == null || interceptor.condition.matches(message))
                    {
                        receivers.Add(interceptor);
                    }
                }
            }
            foreach (MessageInterceptor interceptor in receivers)
            {
                MessageInterceptorEventHandler handler = interceptor.MessageReceived;
                if (handler != null)
                {
                    handler(interceptor, args);
                }
            }
            return receivers.Count;
        }

        private void register()
        {
            lock (sync)
            {
                live.Add(this);
                if (inboxThread == null)
                {
                    inboxThread = new Thread(new ThreadStart(pollInbox));
                    inboxThread.IsBackground = true;
                    inboxThread.Start();
                }
            }
        }

        /// <summary>
        /// Delivers and deletes the files of the inbox folder, in name order, while any
        /// interceptor is live; a final line break in a file is not part of the message. A file
        /// that cannot be read yet is tried again next round.
        /// </summary>
        private static void pollInbox()
        {
            while (true)
            {
                Thread.Sleep(POLL_INTERVAL_MS);
                lock (sync)
                {
                    if (live.Count == 0)
                    {
                        continue;
                    }
                }
                try
                {
                    if (!Directory.Exists(INBOX_DIR))
                    {
                        continue;
                    }
                    string[] files = Directory.GetFiles(INBOX_DIR);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (string file in files)
                    {
                        string body = File.ReadAllText(file).TrimEnd('\r', '\n');
                        File.Delete(file);
                        deliver(body);
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
