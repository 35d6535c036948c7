/*
 * Defines the messages sent through NotificationsManager and the interface of the clients that
 * receive them. Each message carries a code, the project id and optional data; SendNotification
 * hands the same object to each registered client's HandleNotification in turn, on the calling
 * thread, and Notify.SetButtons wraps one such send.
 */
using System;
using bririzoLib;

namespace ILVSLib
{
	/// <summary>
	/// A named value edited in ilInputValuesFrm: Caption, when set, is shown instead of Name, and a
	/// ReadOnly value is shown but never written back.
	/// </summary>
	public class ilNameValue
	{
		public string Name { get; set; }
		public string Caption { get; set; }
		/// <summary>
		/// The type of Value decides how typed text is parsed back: double, float and decimal
		/// become double, int stays int, anything else becomes the text.
		/// </summary>
		public object Value { get; set; }
		public bool ReadOnly { get; set; }
	}

	public interface INotificationMessage { }

	public enum NotificationClientClass { eCLWhatsHappening, eCLProjectView, eCLDocument }

	/// <summary>
	/// Clients stay in NotificationsManager's list until removed.
	/// </summary>
	public interface INotificationClient
	{
		Guid NtfctnClientId { get; }
		Guid NtfctnGroupId { get; }
		NotificationClientClass NtfctnClass { get; }
		bool HandleNotification(INotificationMessage message);
	}

	public enum ProjectViewNotificationCode
	{
		FocusToNode, ProjReloaded, SetMsrmntVisibilityRequest, NewSheetsAdded, ShowPanel, CloseDocument, ClosePanel,
		PanelVisible, ProjDataFilesMerged, eWPVnpcModulesHiding, eWPVnpcModulesShown, SetButtons
	}

	public class ProjectViewNotificationMessage : INotificationMessage
	{
		public ProjectViewNotificationMessage(ProjectViewNotificationCode code, Guid projId, object data)
		{
			Code = code; ProjId = projId; Data = data;
		}
		public ProjectViewNotificationCode Code { get; private set; }
		public Guid ProjId { get; private set; }
		public object Data { get; private set; }
	}

	public class pncFocusNodeInfo
	{
		public Guid FocusToNodeId { get; set; }
		/// <summary>The undo info of the action undone (a RebarsUndoInfo for bars), or null.</summary>
		public object UndoInfo { get; set; }
	}

	public class pncRefreshViewsInfo
	{
		public bool IsRebars { get; set; }
	}

	public class pncModulesInfo
	{
		public string PrevModule { get; set; }
		public string CurrentModule { get; set; }
	}

	public enum DrawingNotificationCode { MarkDwgAsChanged, SheetRegisteredInDatabase, NewSheetWasAssignedToDrawing, SheetDataModified }

	public class SheetNotificationMessage : INotificationMessage
	{
		public SheetNotificationMessage(DrawingNotificationCode code, Guid projId, SheetSpecNtfMsg data)
		{
			Code = code; ProjId = projId; Data = data;
		}
		public DrawingNotificationCode Code { get; private set; }
		public Guid ProjId { get; private set; }
		public SheetSpecNtfMsg Data { get; private set; }
	}

	public enum ProjectDomainNotificationCode { SheetMeasurementChanged }

	public class ProjectDomainNotificationMessage : INotificationMessage
	{
		public ProjectDomainNotificationMessage(ProjectDomainNotificationCode code, Guid projId, string data)
		{
			Code = code; ProjId = projId; Data = data;
		}
		public ProjectDomainNotificationCode Code { get; private set; }
		public Guid ProjId { get; private set; }
		public string Data { get; private set; }
	}

	public static class Notify
	{
		/// <summary>Asks the views of the project to refresh their buttons.</summary>
		public static void SetButtons(Guid projId)
		{
			// No data is sent; each client registered at that moment receives the message before
			// this call returns.
			Notifications.NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.SetButtons, projId, null));
		}
	}
}
