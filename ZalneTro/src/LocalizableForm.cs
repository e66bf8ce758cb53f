/*
 * Base Windows Forms window that can set the title-bar small icon and rewrite the caption from
 * build and settings data. The optional-argument constructor picks ShowTitleBarIcon or
 * HideTitlebarIcon, and either one then calls ForceTitle when forceTitle is set. The parameterless
 * constructor does none of this and leaves the icon and caption untouched.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using ZalneTro;



namespace ZalneTro
{
  [TypeDescriptionProvider(typeof(AbstractControlDescriptionProvider<LocalizableForm, System.Windows.Forms.Form>))]
  public class LocalizableForm : Form
  {
    [DllImport("User32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    protected Icon mCustomIcon;

    protected String mTitle;
    protected bool mShowIcon = true;
    protected bool mForcedTitle = true;
    private const UInt32 WM_SETICON = 0x0080;
    private const int ICON_SMALL = 0;

    public LocalizableForm()
    {
      mShowIcon = true;
      mCustomIcon = null;
    }

    /// <summary>
    /// The helpers read f.Handle, which creates the window handle during construction, so
    /// WM_SETICON has a window to target.
    /// </summary>
    public LocalizableForm(bool showIcon = true, Icon i = null, bool forceTitle = true, string title=null)
    {
      mTitle = title;
      mShowIcon = showIcon;
      mCustomIcon = i;
      mForcedTitle = forceTitle; 
      if (mShowIcon)
      {
        ShowTitleBarIcon(this, forceTitle);
      }
      else
      {
        HideTitlebarIcon(this, forceTitle);
      }
    }

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, string lParam);
    const int WM_SETTEXT = 0x000C;

    public void HideTitlebarIcon(Form f, bool forceTitle = true)
    {
      // The icon made from a blank 1x1 bitmap replaces the small icon, leaving no visible glyph in
      // the title bar.
      using (Bitmap bmp = new Bitmap(1, 1))
      {
        SendMessage(f.Handle, WM_SETICON, (IntPtr)ICON_SMALL, bmp.GetHicon());
      }

      if (forceTitle)
      {
        ForceTitle(f);
      }

    }

    public void ShowTitleBarIcon(Form f, bool forceTitle = true)
    {
      // With no custom icon, the icon is left as it is and only the caption may change.
      if (mCustomIcon != null)
      {
        f.Icon = mCustomIcon;
        SendMessage(f.Handle, WM_SETICON, (IntPtr)ICON_SMALL, mCustomIcon.ToBitmap().GetHicon());
      }

      if (forceTitle)
      {
        ForceTitle(f);
      }

    }

    void ForceTitle(Form f)
    {
      string strLevel = USharpShared.SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel", (string)null);
      string rl = "";
      if (strLevel == "debug")
      {
        rl = " [DEBUG]";
      }
      else if (strLevel == "qac")
      {
        rl = " [QAC]";
      }
      else
      {
        rl = "";
      }

      f.Text = Assembly.GetEntryAssembly().GetName().Name + " " + USharpShared.T.getText("STR_VERSION") + " " + Assembly.GetEntryAssembly().GetName().Version.ToString()+rl;
    }

    /// <summary>
    /// Static fonts are created once per type and shared by every instance and subclass.
    /// </summary>
    protected static Font FONT_ARIAL_12 = new Font("Arial", 12);
    protected static Font FONT_DOSIS_12 = new Font("Dosis", 12);
    protected static Font FONT_ARIAL_16 = new Font("Arial", 16);
    protected static Font FONT_DOSIS_16 = new Font("Dosis", 16);
  }
}
