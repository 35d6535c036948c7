// Stand-in for DevExpress XtraEditors (editors, buttons, split container, message box, repository items) over plain WinForms.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Extensions;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines { Ellipsis, Combo, Plus, Glyph }
	public enum CameraMenuItemVisibility { Auto }
	public enum PictureSizeMode { Clip, Stretch, Zoom }
	public enum ImageLocation { Default, MiddleCenter }
	public enum TextEditStyles { Standard, HideTextEditor }

	public class EditorButton
	{
		public ButtonPredefines Kind;
		public string Caption, ToolTip;
		public bool Enabled = true;
		public object Tag;
		public EditorButton(ButtonPredefines kind) { Kind = kind; }
		public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, ImageLocation imageLocation,
			Image image, KeyShortcut shortcut, SerializableAppearanceObject appearance, string toolTip, object tag, object toolTipContent, bool imageTransparency)
		{
			Kind = kind; Caption = caption; Enabled = enabled; ToolTip = toolTip; Tag = tag;
		}
		internal string Text => !string.IsNullOrEmpty(Caption) ? Caption : Kind == ButtonPredefines.Plus ? "+" : Kind == ButtonPredefines.Combo ? "v" : "...";
	}

	public class EditorButtonCollection : Collection<EditorButton>
	{
		public void AddRange(EditorButton[] buttons) { foreach (EditorButton b in buttons) Add(b); }
	}

	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
	public class ButtonPressedEventArgs : EventArgs { public EditorButton Button; }

	public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);
	public class CustomDisplayTextEventArgs : EventArgs
	{
		public object Value;
		public string DisplayText;
	}
}

namespace DevExpress.XtraEditors.Repository
{
	// Editor settings shared by the cells of a row or column.
	public class RepositoryItem : Component, ISupportInitialize
	{
		public string Name { get; set; }
		public bool AutoHeight { get; set; }
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class RepositoryItemCollection : Collection<RepositoryItem>
	{
		public void AddRange(RepositoryItem[] items) { foreach (RepositoryItem i in items) Add(i); }
	}

	public class RepositoryItemButtonEdit : RepositoryItem
	{
		public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
		public TextEditStyles TextEditStyle { get; set; }
		public event ButtonPressedEventHandler ButtonClick;
		public event CustomDisplayTextEventHandler CustomDisplayText;
		internal void RaiseButtonClick(object editor, EditorButton b) { ButtonClick?.Invoke(editor, new ButtonPressedEventArgs { Button = b }); }
		internal string DisplayText(object value)
		{
			CustomDisplayTextEventArgs e = new CustomDisplayTextEventArgs { Value = value, DisplayText = Convert.ToString(value) };
			CustomDisplayText?.Invoke(this, e);
			return e.DisplayText;
		}
	}

	public class RepositoryItemComboBox : RepositoryItemButtonEdit { }

	public class RepositoryItemColorEdit : RepositoryItemButtonEdit
	{
		public HorzAlignment ColorAlignment { get; set; }
		public bool StoreColorAsInteger { get; set; }
		internal static Color ToColor(object v) { return v is Color ? (Color)v : v == null || v is DBNull ? Color.Empty : Color.FromArgb(Convert.ToInt32(v)); }
		internal object FromColor(Color c) { return StoreColorAsInteger ? (object)c.ToArgb() : c; }
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		public object ValueChecked { get; set; } = 1;
		public object ValueUnchecked { get; set; } = 0;
		public event EventHandler CheckedChanged;
		internal bool IsChecked(object v) { return v is bool ? (bool)v : DataHelper.SameKey(v, ValueChecked); }
		internal void RaiseCheckedChanged(bool state) { CheckedChanged?.Invoke(new CheckEdit { Checked = state }, EventArgs.Empty); }
	}

	// A drop-down list over DataSource (DataTable, DataView or IList) showing DisplayMember, holding ValueMember.
	public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
	{
		public object DataSource { get; set; }
		public string ValueMember { get; set; }
		public string DisplayMember { get; set; }
		public bool ShowHeader { get; set; }
		public bool ShowFooter { get; set; }
		public int DropDownRows { get; set; }
		public Size PopupFormMinSize { get; set; }
		public event EventHandler EditValueChanged;
		internal void RaiseEditValueChanged(object editor) { EditValueChanged?.Invoke(editor, EventArgs.Empty); }
	}

	public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
	{
		public bool IsFloatValue { get; set; } = true;
		public decimal MinValue { get; set; }
		public decimal MaxValue { get; set; }
	}
}

namespace DevExpress.XtraEditors
{
	public enum SplitPanelVisibility { Both, Panel1, Panel2 }
	public enum SplitFixedPanel { None, Panel1, Panel2 }

	public class SimpleButton : Button { }
	public class CheckEdit : CheckBox { }
	public class PanelControl : Panel, ISupportInitialize
	{
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class PictureEditProperties : ISupportInitialize
	{
		internal PictureBox Owner;
		public CameraMenuItemVisibility ShowCameraMenuItem;
		public PictureSizeMode SizeMode
		{
			get { return Owner.SizeMode == PictureBoxSizeMode.Zoom ? PictureSizeMode.Zoom : Owner.SizeMode == PictureBoxSizeMode.StretchImage ? PictureSizeMode.Stretch : PictureSizeMode.Clip; }
			set { Owner.SizeMode = value == PictureSizeMode.Zoom ? PictureBoxSizeMode.Zoom : value == PictureSizeMode.Stretch ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Normal; }
		}
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class PictureEdit : PictureBox
	{
		public PictureEdit() { Properties.Owner = this; BorderStyle = BorderStyle.FixedSingle; }
		public PictureEditProperties Properties { get; } = new PictureEditProperties();
	}

	// SplitterPosition is kept until the control is big enough for it.
	public class SplitContainerControl : SplitContainer, ISupportInitialize
	{
		int pos;
		SplitPanelVisibility visibility;
		public SplitPanelVisibility PanelVisibility
		{
			get { return visibility; }
			set { visibility = value; Panel1Collapsed = value == SplitPanelVisibility.Panel2; Panel2Collapsed = value == SplitPanelVisibility.Panel1; }
		}
		public int SplitterPosition { get { return pos; } set { pos = value; ApplyPosition(); } }
		public new SplitFixedPanel FixedPanel { get { return (SplitFixedPanel)base.FixedPanel; } set { base.FixedPanel = (FixedPanel)value; } }
		// True: the panels side by side.
		public bool Horizontal { get { return Orientation == Orientation.Vertical; } set { Orientation = value ? Orientation.Vertical : Orientation.Horizontal; ApplyPosition(); } }
		void ApplyPosition()
		{
			int size = Orientation == Orientation.Vertical ? Width : Height;
			if (pos > Panel1MinSize && pos < size - Panel2MinSize - SplitterWidth && SplitterDistance != pos) SplitterDistance = pos;
		}
		protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); ApplyPosition(); }
		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { ApplyPosition(); }
	}

	// A text box (a label when the text editor is hidden) with one button per EditorButton of Properties.
	public class ButtonEdit : UserControl
	{
		object value;
		bool setting, edited;
		readonly TextBox box = new TextBox { Dock = DockStyle.Fill };
		readonly Label label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
		public ButtonEdit(RepositoryItemButtonEdit properties)
		{
			Properties = properties;
			Height = box.PreferredHeight;
			Controls.Add(properties.TextEditStyle == TextEditStyles.HideTextEditor ? (Control)label : box);
			foreach (EditorButton eb in properties.Buttons)
			{
				Button b = new Button { Text = eb.Text, Width = 24, Dock = DockStyle.Right, Enabled = eb.Enabled, Tag = eb };
				b.Click += (s, e) => Properties.RaiseButtonClick(this, eb);
				if (eb.ToolTip != null) new ToolTip().SetToolTip(b, eb.ToolTip);
				Controls.Add(b);
			}
			box.TextChanged += (s, e) => { edited |= !setting; OnTextChanged(e); };
		}
		public RepositoryItemButtonEdit Properties { get; }
		// Read-only: no typing; the buttons still raise ButtonClick.
		public bool ReadOnly { get { return box.ReadOnly; } set { box.ReadOnly = value; } }
		// The value, shown through the repository item's CustomDisplayText; typed text replaces it.
		public object EditValue
		{
			get { return edited ? box.Text : value; }
			set
			{
				this.value = value;
				setting = true;
				box.Text = label.Text = Properties.DisplayText(value);
				setting = edited = false;
			}
		}
		public override string Text { get { return box.Parent != null ? box.Text : label.Text; } set { box.Text = value; } }
	}

	// A modal form named "XtraMessageBoxForm" whose buttons carry their DialogResult.
	public static class XtraMessageBox
	{
		public static DialogResult Show(string text) { return Show(text, ""); }
		public static DialogResult Show(string text, string caption) { return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None); }
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			DialogResult[] results =
				buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel } :
				buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No } :
				buttons == MessageBoxButtons.YesNoCancel ? new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel } :
				buttons == MessageBoxButtons.RetryCancel ? new[] { DialogResult.Retry, DialogResult.Cancel } :
				buttons == MessageBoxButtons.AbortRetryIgnore ? new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore } : new[] { DialogResult.OK };
			using (Form f = new Form { Name = "XtraMessageBoxForm", Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = false })
			{
				Icon ico = icon == MessageBoxIcon.Question ? SystemIcons.Question : icon == MessageBoxIcon.Warning ? SystemIcons.Warning : icon == MessageBoxIcon.Error ? SystemIcons.Error : icon == MessageBoxIcon.Information ? SystemIcons.Information : null;
				int x = ico == null ? 12 : 56;
				if (ico != null) f.Controls.Add(new PictureBox { Image = ico.ToBitmap(), Bounds = new Rectangle(12, 12, 32, 32) });
				Label l = new Label { Text = text, Location = new Point(x, 14), MaximumSize = new Size(420, 0), AutoSize = true };
				f.Controls.Add(l);
				int w = Math.Max(x + l.PreferredSize.Width + 12, results.Length * 81 + 12), y = Math.Max(56, l.PreferredSize.Height + 28);
				f.ClientSize = new Size(w, y + 35);
				for (int i = 0; i < results.Length; i++)
				{
					Button b = new Button { Text = results[i].ToString(), DialogResult = results[i], Name = "btn" + results[i], Bounds = new Rectangle(w - (results.Length - i) * 81, y, 75, 23) };
					f.Controls.Add(b);
					if (i == 0) f.AcceptButton = b;
					if (results[i] == DialogResult.Cancel || results[i] == DialogResult.No) f.CancelButton = b;
				}
				return f.ShowDialog(Form.ActiveForm);
			}
		}
	}
}
