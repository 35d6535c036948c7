using System.Collections.Generic;

namespace ILVSLib.Notifications
{
	/// <summary>Delivers each message synchronously to every registered client.</summary>
	public static class NotificationsManager
	{
		static readonly List<INotificationClient> s_Clients = new List<INotificationClient>();

		public static void AddNotificationClient(INotificationClient client)
		{
			if(client != null && !s_Clients.Contains(client)) s_Clients.Add(client);
		}

		public static void RemoveNotificationClient(INotificationClient client)
		{
			s_Clients.Remove(client);
		}

		/// <summary>Clients added while sending get the next message; clients removed while sending get no more.</summary>
		public static void SendNotification(INotificationMessage message)
		{
			foreach(INotificationClient c in s_Clients.ToArray())
				if(s_Clients.Contains(c)) c.HandleNotification(message);
		}
	}
}
