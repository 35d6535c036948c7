/*
 * Declares the shared types through which modules reach the main window and the open sheet without
 * referencing the window class: IProjectUI, IMainFrmOperations and IMainFrmIntfc are implemented
 * by MainFrm, and MainOps holds the instance that MainFrm registers. MessageException separates
 * user messages from errors in the application's exception handler.
 */
using System;
using System.Drawing;
using bririzoMsrmntsBaseUI;
using HostServices;
using VectorDraw.Professional.vdObjects;

namespace bririzoLib
{
	public enum ProjectPanel { Rebars }

	public static class MsgsConsts
	{
		/// <summary>
		/// Two filter entries: .xlsx files first, all files second.
		/// </summary>
		public const string XLSFileFilter = "Excel files (*.xlsx)|*.xlsx|All files (*.*)|*.*";
	}

	public class SheetSpecNtfMsg
	{
		public vdDocument SheetDoc { get; set; }
	}

	/// <summary>A user message: whoever catches it shows its Message.</summary>
	public class MessageException : Exception
	{
		public MessageException(string message) : base(message) { }
	}

	public interface IDocMsrmnts2dCtrl
	{
		/// <summary>
		/// The sheet's VectorDraw document shown by the control.
		/// </summary>
		vdDocument vdDoc { get; }
	}

	public interface IProjectUI
	{
		IProjectDomainExt Proj { get; }
		object ActiveModule { get; }
		bool IsDrawing { get; }
		ProjectPanel ActivePanel { get; }
		bool MeasurementIsLocked(Guid msrmntId);
	}

	public interface IProjectModuleMsrmnts2dUI
	{
		DocCtrl CurDocCtrl { get; }
		vdDocument CurDoc { get; }
		bool CurDocIsEditable { get; }
	}

	public interface IMainFrmOperations
	{
		IProjectDomainExt Proj { get; }
		bool RebarEnableWBSItem { get; }
		/// <summary>Message keys (RsrcMngr) of the WBS button tip and the WBS row caption.</summary>
		string RebarSelectWBSMsg { get; }
		string RebarElmntWBSCaption { get; }
	}

	public interface IRebarElmntCtrl { }

	public class DefaultAppearance
	{
		public Color BackColor { get; set; }
	}

	public interface IMainFrmIntfc
	{
		bool LayoutRestoredFromRegistry { get; }
		DefaultAppearance DefAppearance { get; }
	}

	public static class MainOps
	{
		/// <summary>
		/// Set by the main window's constructor; null until a main window exists.
		/// </summary>
		public static IMainFrmOperations MainFrmOperations { get; set; }
	}
}
