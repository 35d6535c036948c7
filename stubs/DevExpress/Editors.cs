// Stand-in for DevExpress XtraEditors (editors, repository items, split container, message box) over WinForms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data.Extensions;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines { Combo, Plus, Glyph }
	public enum CameraMenuItemVisibility { Auto }
	public enum PictureSizeMode { Clip, Stretch, Zoom = 4 }
	public enum ImageLocation { MiddleCenter }
	public enum TextEditStyles { Standard, HideTextEditor }

	public class EditorButton
	{
		public ButtonPredefines Kind;
		public string ToolTip;
		public object Tag;
		public EditorButton(ButtonPredefines kind) { Kind = kind; }
		/// <summary>
		/// This stub keeps only kind, tool tip and tag. Caption, width, enabled, visible, image,
		/// shortcut and appearance are dropped, whereas DevExpress applies them to the button.
		/// </summary>
		public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, ImageLocation imageLocation,
			Image image, KeyShortcut shortcut, SerializableAppearanceObject appearance, string toolTip, object tag, object toolTipContent, bool imageTransparency) { Kind = kind; ToolTip = toolTip; Tag = tag; }
	}


	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
	public class ButtonPressedEventArgs : EventArgs { public EditorButton Button; }

	public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);
	public class CustomDisplayTextEventArgs : EventArgs { public object Value; public string DisplayText; }
}

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItem : Component, ISupportInitialize
	{
		public string Name;
		public bool AutoHeight;
		public void BeginInit() { }
		public void EndInit() { }
	}


	public class RepositoryItemButtonEdit : RepositoryItem
	{
		public readonly ItemCollection<EditorButton> Buttons = new ItemCollection<EditorButton>();
		public TextEditStyles TextEditStyle;
		public event ButtonPressedEventHandler ButtonClick;
		public event CustomDisplayTextEventHandler CustomDisplayText;
		internal void RaiseButtonClick(object editor, EditorButton b) { ButtonClick?.Invoke(editor, new ButtonPressedEventArgs { Button = b }); }
		internal string DisplayText(object value) { var e = new CustomDisplayTextEventArgs { Value = value, DisplayText = Convert.ToString(value) }; CustomDisplayText?.Invoke(this, e); return e.DisplayText; }
	}

	public class RepositoryItemComboBox : RepositoryItemButtonEdit { }

	public class RepositoryItemColorEdit : RepositoryItemButtonEdit
	{
		public HorzAlignment ColorAlignment;
		public bool StoreColorAsInteger;
		internal static Color ToColor(object v) { return v == null || v is DBNull ? Color.Empty : Color.FromArgb(Convert.ToInt32(v) | -16777216); }
		internal object FromColor(Color c) { return StoreColorAsInteger ? (object)c.ToArgb() : c; }
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		public object ValueChecked = 1, ValueUnchecked = 0;
		public event EventHandler CheckedChanged;
		internal bool IsChecked(object v) { return v is bool ? (bool)v : DataHelper.SameKey(v, ValueChecked); }
		internal void RaiseCheckedChanged(bool state) { CheckedChanged?.Invoke(new CheckEdit { Checked = state }, EventArgs.Empty); }
	}

	public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
	{
		public object DataSource { get; set; }
		public string ValueMember, DisplayMember;
		public bool ShowHeader, ShowFooter;
		public int DropDownRows;
		public Size PopupFormMinSize;
		public event EventHandler EditValueChanged;
		internal void RaiseEditValueChanged(object editor) { EditValueChanged?.Invoke(editor, EventArgs.Empty); }
	}

	public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
	{
		public bool IsFloatValue = true;
		/// <summary>
		/// This stub does not enforce these limits, whereas DevExpress restricts the spin editor's
		/// value by them.
		/// </summary>
		public decimal MinValue, MaxValue;
	}
}

namespace DevExpress.XtraEditors
{
	public enum SplitPanelVisibility { Both, Panel1, Panel2 }
	public enum SplitFixedPanel { None }

	public class SimpleButton : Button { }
	public class CheckEdit : CheckBox { }
	public class PanelControl : Panel, ISupportInitialize
	{
		public void BeginInit() { }
		public void EndInit() { }
	}

	// Properties is the control itself.
	public class PictureEdit : PictureBox
	{
		public PictureEdit Properties => this;
		public CameraMenuItemVisibility ShowCameraMenuItem;
		public new PictureSizeMode SizeMode { get { return (PictureSizeMode)base.SizeMode; } set { base.SizeMode = (PictureBoxSizeMode)value; } }
	}

	// SplitterPosition is kept until the control is big enough for it.
	public class SplitContainerControl : SplitContainer, ISupportInitialize
	{
		int pos;
		SplitPanelVisibility vis;
		public SplitPanelVisibility PanelVisibility { get { return vis; } set { vis = value; Panel1Collapsed = value == SplitPanelVisibility.Panel2; Panel2Collapsed = value == SplitPanelVisibility.Panel1; } }
		public int SplitterPosition { get { return pos; } set { pos = value; ApplyPosition(); } }
		public new SplitFixedPanel FixedPanel { set { base.FixedPanel = (FixedPanel)value; } }
		public bool Horizontal { set { Orientation = value ? Orientation.Vertical : Orientation.Horizontal; ApplyPosition(); } }
		void ApplyPosition() { if (pos > Panel1MinSize && pos < (Orientation == Orientation.Vertical ? Width : Height) - Panel2MinSize - SplitterWidth) SplitterDistance = pos; }
		protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); ApplyPosition(); }
		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { ApplyPosition(); }
	}

	public class ButtonEdit : UserControl
	{
		object value;
		bool setting, edited;
		readonly TextBox box = new TextBox { Dock = DockStyle.Fill };
		public readonly RepositoryItemButtonEdit Properties;
		public ButtonEdit(RepositoryItemButtonEdit properties)
		{
			Properties = properties;
			Controls.Add(box);
			foreach (EditorButton eb in properties.Buttons)
			{
				var b = new Button { Text = eb.Kind == ButtonPredefines.Plus ? "+" : eb.Kind == ButtonPredefines.Combo ? "v" : "...", Width = 24, Dock = DockStyle.Right };
				b.Click += (s, e) => Properties.RaiseButtonClick(this, eb);
				new ToolTip().SetToolTip(b, eb.ToolTip);
				Controls.Add(b);
			}
			box.ReadOnly = properties.TextEditStyle == TextEditStyles.HideTextEditor;
			box.TextChanged += (s, e) => { edited |= !setting; OnTextChanged(e); };
		}
		public object EditValue { get { return edited ? box.Text : value; } set { this.value = value; setting = true; box.Text = Properties.DisplayText(value); setting = edited = false; } }
		public override string Text { get { return box.Text; } set { box.Text = value; } }
	}

	// Form "XtraMessageBoxForm", buttons "btn" + DialogResult.
	public static class XtraMessageBox
	{
		/// <summary>
		/// The icon is ignored, and any button set other than YesNo gives a single OK button. The
		/// DevExpress message box shows the icon and the requested buttons.
		/// </summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			using (Form f = new Form { Name = "XtraMessageBoxForm", Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(400, 130) })
			{
				f.Controls.Add(new Label { Text = text, Bounds = new Rectangle(12, 12, 376, 76) });
				int x = 313;
				foreach (DialogResult r in buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.No, DialogResult.Yes } : new[] { DialogResult.OK })
				{
					var b = new Button { Text = r.ToString(), DialogResult = r, Name = "btn" + r, Bounds = new Rectangle(x, 98, 75, 23) };
					f.Controls.Add(b);
					f.CancelButton = f.CancelButton ?? b;
					f.AcceptButton = b;
					x -= 81;
				}
				return f.ShowDialog(Form.ActiveForm);
			}
		}
	}
}
