/*
 * Buffers messages by id between ResetMessageData and ShowMessageBox, then queues them as
 * notifications in groups of up to six lines. Outside that window, AddMessageData queues each
 * message as its own notification at once. Three static fields hold the shared buffer, the group
 * size and the waiting flag.
 */
using System.Collections.Generic;

namespace GalriVo
{
    public class MessageData
    {
        public MessageData ()
        {
        }

        #region message data

        static Dictionary<string, string> messageList = new Dictionary<string, string>();
        static int showMessageCount = 6;
        static bool isWaitShow = false;

        public static void ResetMessageData()
        {
            messageList.Clear();
            isWaitShow = true;
        }

        public static void AddMessageData(string id, string message)
        {
            if(isWaitShow == true)
            {
                // A repeated id within one batch is ignored, so the first message for that id is
                // the one shown.
                if(!messageList.ContainsKey(id))
                {
                    messageList.Add(id, message);
                }
            }
            else
            {
                NotificationManager.Instance.QueueNotification(message, null);
            }
        }

        public static void ShowMessageBox()
        {
            // The flag is cleared before the empty check, so later AddMessageData calls notify
            // immediately even when nothing was buffered.
            isWaitShow = false;

            if(messageList == null || messageList.Count == 0)
            {
                return;
            }

            string resultMessage = string.Empty;
            int nowShowMessageCount = 0;
            // For example, 8 buffered messages produce one notification of 6 lines and then one of
            // 2, each line ending in a newline.
            foreach(KeyValuePair<string, string> kvp in messageList)
            {
                resultMessage += kvp.Value + "\n";
                nowShowMessageCount ++;

                if(nowShowMessageCount >= showMessageCount)
                {
                    NotificationManager.Instance.QueueNotification(resultMessage, null);
                    resultMessage = string.Empty;
                    nowShowMessageCount = 0;
                }
            }

            if(nowShowMessageCount > 0)
            {
                NotificationManager.Instance.QueueNotification(resultMessage, null);
            }
        }
        #endregion
    }
}
