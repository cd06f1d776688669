/*
 * Shows a time and a status line in a separate window, and recomputes both labels' fonts and
 * positions from the client size on every resize. Other code sets the text through writeMainTime
 * and writeComment. Double-clicking the form, panel or labels, the panel's context menu, or Escape
 * while in full screen switches between a borderless maximized window and the previous window. The
 * previous window's state is captured on entering full screen and used to restore it. A user's
 * close requests are cancelled, and the constructor removes Close from the window menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Timeman
{
    public class Form2 : Form
    {
        // 閉じる(&C)を無効にするための定数
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x00000000;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label MainTime;
        private System.Windows.Forms.Label Comment;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 全画面表示ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 小さいサイズに戻すToolStripMenuItem;

        public Form1 pointer;

        /// <summary>
        /// FullScreenMode decides whether double-click and Escape restore or enlarge the window;
        /// the three prev fields hold the window state, border style and client size to return to.
        /// </summary>
        private bool FullScreenMode;
        private System.Windows.Forms.FormWindowState prevFormState;
        private System.Windows.Forms.FormBorderStyle prevFormStyle;
        private System.Drawing.Size prevFormSize;

        [DllImport("User32.dll")]
        extern static IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);

        [DllImport("User32.dll")]
        extern static uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

        /// <summary>
        /// 使用されているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // components owns contextMenuStrip1, because the strip was constructed with it, so
            // disposing components also releases the menu.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Timeman.Form2));
            this.MainTime = new System.Windows.Forms.Label();
            this.Comment = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.全画面表示ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.小さいサイズに戻すToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainTime
            // 
            this.MainTime.AutoSize = true;
            this.MainTime.BackColor = System.Drawing.SystemColors.Control;
            this.MainTime.Font = new System.Drawing.Font("MS UI Gothic", 72F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.MainTime.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.MainTime.Location = new System.Drawing.Point(11, 23);
            this.MainTime.Name = "MainTime";
            this.MainTime.Size = new System.Drawing.Size(254, 97);
            this.MainTime.TabIndex = 0;
            this.MainTime.Text = "00:00";
            this.MainTime.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            // 
            // Comment
            // 
            this.Comment.AutoSize = true;
            this.Comment.BackColor = System.Drawing.SystemColors.Control;
            this.Comment.Font = new System.Drawing.Font("MS UI Gothic", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Comment.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.Comment.Location = new System.Drawing.Point(11, 133);
            this.Comment.Name = "Comment";
            this.Comment.Size = new System.Drawing.Size(234, 35);
            this.Comment.TabIndex = 1;
            this.Comment.Text = "00:00 開始です";
            this.Comment.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            // 
            // panel1
            // 
            this.panel1.ContextMenuStrip = this.contextMenuStrip1;
            this.panel1.Controls.Add(this.Comment);
            this.panel1.Controls.Add(this.MainTime);
            this.panel1.Location = new System.Drawing.Point(-2, -1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(370, 263);
            this.panel1.TabIndex = 2;
            this.panel1.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.全画面表示ToolStripMenuItem,
            this.小さいサイズに戻すToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(136, 48);
            // 
            // 全画面表示ToolStripMenuItem
            // 
            this.全画面表示ToolStripMenuItem.Name = "全画面表示ToolStripMenuItem";
            this.全画面表示ToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.全画面表示ToolStripMenuItem.Text = "全画面表示";
            this.全画面表示ToolStripMenuItem.Click += new System.EventHandler(this.OnToFullScreen);
            // 
            // 小さいサイズに戻すToolStripMenuItem
            // 
            this.小さいサイズに戻すToolStripMenuItem.Name = "小さいサイズに戻すToolStripMenuItem";
            this.小さいサイズに戻すToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.小さいサイズに戻すToolStripMenuItem.Text = "小さなサイズに戻す";
            this.小さいサイズに戻すToolStripMenuItem.Visible = false;
            this.小さいサイズに戻すToolStripMenuItem.Click += new System.EventHandler(this.OnToNormalScreen);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(365, 258);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(200, 150);
            this.Name = "Form2";
            this.Text = "TimeManager Second Window";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.ResizeEnd += new System.EventHandler(this.OnResizeEnd);
            this.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.Resize += new System.EventHandler(this.OnResize);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Builds the controls, then reads Handle, which creates the native window so GetSystemMenu
        /// can return its window menu. RemoveMenu then deletes the Close command by command id
        /// (MF_BYCOMMAND), which also disables the title-bar close box. Finally it sizes the text for
        /// the initial client area and seeds the restore fields, so ToNormalScreen has values even if
        /// ToFullScreen never ran.
        /// </summary>
        public Form2()
        {
            InitializeComponent();
            // メニューの取得
            IntPtr hMenu = GetSystemMenu( this.Handle, 0);
            // メニューの無効化
            RemoveMenu(hMenu, SC_CLOSE, MF_BYCOMMAND);

            setFontandPosition();

            // フルスクリーン用記憶
            FullScreenMode = false;
            prevFormState = FormWindowState.Normal;
            prevFormStyle = FormBorderStyle.Sizable;
            prevFormSize = this.ClientSize;
        }

        /// <summary>
        /// Sizes MainTime so its height is about 78% of the client height, and shrinks it if its
        /// estimated width exceeds 98% of the client width. It centres MainTime horizontally at 39%
        /// of the height, then sizes Comment from 15% of the height and places it at the left edge,
        /// 80% down. Widths come from the fixed ratios, not from measuring the text.
        /// </summary>
        private void setFontandPosition()
        {
            double widthRatio;      //MainTime: Font.Size（高さ）: フォームの高さ = 2.853333..: 0.92
            double rightMargin;     //MainTime: 右への余白 / font.Size = 0.26
            double topMargin;       //MainTime: 上への余白 / font.Size = 0.22

            double fontSize;        //フォントサイズ
            double mainWidth;       //MainTime: 幅
            double mainHeight;      //MainTime: 高さ
            double mainLeft;        //MainTime: 左座標
            double mainTop;         //MainTime: 上座標

            double commentWidth;    //Comment: 幅
            double commentLeft;     //Comment: 左座標
            double commentTop;      //Comment: 上座標

            widthRatio = 2.8533333333333335;
            double heightRatio = 0.92;
            rightMargin = 0.26;
            topMargin = 0.22;

            // For the designer's 365x258 client area: 258 * 0.78 / 0.92 ≈ 218.7.
            fontSize = this.ClientSize.Height * 0.78 / heightRatio;
            // Font rejects sizes of zero or less, and the client height can be 0, for example
            // while minimized.
            if (fontSize < 1) { fontSize = 1; }

            mainWidth = widthRatio * fontSize;
            mainHeight = heightRatio * fontSize;

            // At 218.7 the estimated width is about 624, above 365 * 0.98 ≈ 357.7, so the size
            // becomes 357.7 / 2.853 ≈ 125.4 and the width exactly 357.7.
            if (this.ClientSize.Width * 0.98 < mainWidth)
            {
                fontSize = fontSize * this.ClientSize.Width * 0.98 / mainWidth;
                if (fontSize < 1) { fontSize = 1; }

                mainWidth = widthRatio * fontSize;
                mainHeight = heightRatio * fontSize;
            }

            // The label keeps its font when the new one is equal, so only a replaced font is
            // disposed.
            System.Drawing.Font oldFont = MainTime.Font;
            MainTime.Font = new System.Drawing.Font("MS UI Gothic", (float)fontSize);
            if (MainTime.Font != oldFont) { oldFont.Dispose(); }

            // With size 125.4: 182.5 − 178.9 − 32.6 ≈ −29.0, which the int cast truncates to −28,
            // so the label may start left of the client area.
            mainLeft = this.ClientSize.Width * 0.5 - mainWidth / 2 - rightMargin * fontSize;
            // 100.6 − 57.7 − 27.6 ≈ 15.4, giving y = 15.
            mainTop = this.ClientSize.Height * 0.39 - mainHeight / 2 - topMargin * fontSize;
            MainTime.Location = new Point((int)mainLeft, (int)mainTop);

            fontSize = this.ClientSize.Height * 0.15;
            if (fontSize < 1) { fontSize = 1; }

            // Comment is assumed to be about 12 font sizes wide; at height 258 that is 38.7 * 12 =
            // 464.4, above 357.7, so the size drops to 357.7 / 12 ≈ 29.8.
            commentWidth = 12 * fontSize;
            if (this.ClientSize.Width * 0.98 < commentWidth)
            {
                fontSize = fontSize * this.ClientSize.Width * 0.98 / commentWidth;
                if (fontSize < 1) { fontSize = 1; }
            }

            oldFont = Comment.Font;
            Comment.Font = new System.Drawing.Font("MS UI Gothic", (float)fontSize);
            if (Comment.Font != oldFont) { oldFont.Dispose(); }
            commentLeft = 0;
            commentTop = this.ClientSize.Height * 0.8;
            Comment.Location = new Point((int)commentLeft, (int)commentTop);

            // Keeps the panel, which carries the context menu and a double-click handler, over the
            // whole client area so both work anywhere in it.
            panel1.Size = this.ClientSize;

        }

        /// <summary>
        /// Resize also fires during a drag and on maximize or restore, so the text tracks the size
        /// live.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            setFontandPosition();
        }

        private void OnResizeEnd(object sender, EventArgs e)
        {
            setFontandPosition();
        }


        private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // A user's close request is refused; a shutdown, logoff or application exit is not.
            e.Cancel = (e.CloseReason == CloseReason.UserClosing);
        }

        /// <summary>
        /// AutoSize lets the label grow with the new text, but its position is only recomputed on
        /// the next resize.
        /// </summary>
        public void writeMainTime(string str){
            MainTime.Text = str;
        }

        public void writeComment(string str) {
            Comment.Text = str;
        }

        /// <summary>
        /// Captures the current state before changing it, then drops the border so the maximized
        /// window has no title bar or frame.
        /// </summary>
        public void ToFullScreen() {
            prevFormState = this.WindowState;
            prevFormStyle = this.FormBorderStyle;
            prevFormSize = this.ClientSize;
            this.FormBorderStyle = FormBorderStyle.None;
            this.WindowState = FormWindowState.Maximized;
            FullScreenMode = true;
        }

        /// <summary>
        /// Restores the border and window state, then the client size, from values stored by
        /// ToFullScreen or the constructor. These two public methods leave the menu items
        /// unchanged; only the On handlers swap them.
        /// </summary>
        public void ToNormalScreen() {
            this.FormBorderStyle = prevFormStyle;
            this.WindowState = prevFormState;
            this.ClientSize = prevFormSize;
            FullScreenMode = false;
        }

        /// <summary>
        /// KeyPreview is set, so Escape reaches the form even when a child control has focus;
        /// outside full screen it does nothing.
        /// </summary>
        private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (FullScreenMode)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    this.OnToNormalScreen(sender, e);
                }
            }
        }

        private void OnDoubleClicked(object sender, EventArgs e)
        {
            if (FullScreenMode)
            {
                this.OnToNormalScreen(sender, e);
            }
            else
            {
                this.OnToFullScreen(sender, e);
            }
        }

        /// <summary>
        /// Hides the chosen menu item and shows the other, so the context menu only ever offers the
        /// opposite switch.
        /// </summary>
        private void OnToFullScreen(object sender, EventArgs e) {
            this.ToFullScreen();
            全画面表示ToolStripMenuItem.Visible = false;
            小さいサイズに戻すToolStripMenuItem.Visible = true;
        }
        private void OnToNormalScreen(object sender, EventArgs e) {
            this.ToNormalScreen();
            全画面表示ToolStripMenuItem.Visible = true;
            小さいサイズに戻すToolStripMenuItem.Visible = false;
        }
    }
}
