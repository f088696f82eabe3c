// Replacement for com.ootii.Messages: messages dispatched by type to the handlers listening for
// it; a delay above 0 sends the message later, in engine time.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.ootii.Messages
{
    public interface IMessage
    {
        object Sender { get; }
        string Type { get; }
        object Data { get; }
    }

    public delegate void MessageHandler(IMessage message);

    public static class MessageDispatcher
    {
        class Message : IMessage
        {
            public object Sender { get; set; }
            public string Type { get; set; }
            public object Data { get; set; }
        }

        static readonly Dictionary<string, List<MessageHandler>> listeners = new Dictionary<string, List<MessageHandler>>();

        /// <summary>
        /// The immediate flag is ignored and the handler is added at once; the ootii dispatcher can
        /// otherwise defer the change.
        /// </summary>
        public static void AddListener(string messageType, MessageHandler handler, bool immediate = false)
        {
            if (!listeners.TryGetValue(messageType, out var handlers)) listeners[messageType] = handlers = new List<MessageHandler>();
            handlers.Add(handler);
        }

        public static void RemoveListener(string messageType, MessageHandler handler, bool immediate = false)
        {
            if (listeners.TryGetValue(messageType, out var handlers)) handlers.Remove(handler);
        }

        public static void SendMessage(object sender, string messageType, object data, float delay)
        {
            var message = new Message { Sender = sender, Type = messageType, Data = data };
            if (delay > 0) Engine.Run(Later(message, delay));
            else Dispatch(message);
        }

        static IEnumerator Later(Message message, float delay)
        {
            yield return new WaitForSeconds(delay);
            Dispatch(message);
        }

        static void Dispatch(Message message)
        {
            if (!listeners.TryGetValue(message.Type, out var handlers)) return;
            foreach (var handler in handlers.ToArray()) handler(message);
        }
    }
}
