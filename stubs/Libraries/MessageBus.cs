// Replacement for DSoft.MessageBus (not served by any package registry), written from the app's calls:
// MessageBus.Subscribe(MessageBusEventHandler), MessageBusEventHandler { EventId, EventAction },
// MessageBusEvent.Data, plus the Post that HelperAndroid.sendMessageBus needs.
// An in-process bus: Post calls, on the poster's thread, the EventAction of every handler subscribed with
// that event id, in the order they subscribed. An exception thrown by a handler goes back to the poster.
using System;
using System.Collections.Generic;

namespace DSoft.MessageBus
{
	public class MessageBusEvent
	{
		public string EventId { get; set; }
		public object Sender { get; set; }
		public object Data { get; set; }
	}

	public class MessageBusEventHandler
	{
		public string EventId { get; set; }
		public Action<object, MessageBusEvent> EventAction { get; set; }
	}

	public static class MessageBus
	{
		private static readonly List<MessageBusEventHandler> HANDLERS = new List<MessageBusEventHandler>();

		public static void Subscribe(MessageBusEventHandler handler)
		{
			lock (HANDLERS)
			{
				if (!HANDLERS.Contains(handler))
					HANDLERS.Add(handler);
			}
		}

		public static void Post(string eventId, object sender, object[] data)
		{
			MessageBusEventHandler[] targets;
			lock (HANDLERS)
			{
				targets = HANDLERS.FindAll(h => h.EventId == eventId).ToArray();
			}
			MessageBusEvent evnt = new MessageBusEvent { EventId = eventId, Sender = sender, Data = data };
			foreach (MessageBusEventHandler h in targets)
			{
				if (h.EventAction != null)
					h.EventAction(sender, evnt);
			}
		}
	}
}
