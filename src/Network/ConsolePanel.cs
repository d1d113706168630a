/*
 * Shows an in-game log console that can be docked to any screen edge. OnEnable2 loads the console
 * GUI, wires the three buttons and applies the starting dock, collapse and word-wrap settings.
 * HandleInput switches the dock on arrow keys, on desktop only. It also rebuilds the text whenever
 * ConsoleLog.LogCounter differs from the value last shown. Resetting logCounter to -1 in the apply
 * methods is how a setting change forces that rebuild.
 */
using b;
using Magic.Gui.Unity.Controls;
using Persistence;
using System;

namespace Network

{
    public class ConsolePanel : PanelBase

    {
        public Button ButtonClear;

        public Button ButtonCollapse;

        public Button ButtonWordWrap;

        public Canvas Canvas;

        public Canvas CanvasText;

        public Text Text;

        /// <summary>
        /// Holds the ConsoleLog.LogCounter value the text was last built from. The apply methods
        /// set it to -1 to request a rebuild.
        /// </summary>
        private int logCounter = -1;

        /// <summary>
        /// Thickness of the docked panel: its height when docked up or down, its width when docked
        /// left or right. It is read from the canvas height on enable, or 250 when that is unset.
        /// </summary>
        private float panelSize;

        private bool collapse;

        private bool wordWrap;

        /// <summary>
        /// Starts as Down, the mode OnEnable2 applies. That first ApplyDisplay call therefore
        /// returns early, and the canvas keeps its loaded layout.
        /// </summary>
        private ConsolePanel.ViewMode viewMode = ConsolePanel.ViewMode.Down;

        public override void OnEnable2()
        {
            base.OnEnable2();
            base.SetGui((ConsoleState)global::Magic.Gui.Unity.Reader.GuiReader.LoadGui("StateConsole"));
            this.GetGui().Refresh();
            // Must be set before any ApplyDisplay call that changes mode, since every dock size
            // comes from panelSize.
            this.panelSize = Canvas.Height ?? 250f;
            ButtonClear.SetText("Clear");
            this.ButtonClear.OnClick = delegate (Button button)
            {
                ConsoleLog.Clear();
            };
            this.ButtonCollapse.OnClick = new Action<Button>(this.OnCollapsePressed);
            this.ButtonWordWrap.OnClick = new Action<Button>(this.OnWordWrapPressed);
            this.ApplyDisplay(ConsolePanel.ViewMode.Down);
            // These run even though ApplyDisplay returned early, so the button labels and the wrap
            // setting are set and the first text build is forced.
            this.ApplyCollapse(this.collapse);
            this.ApplyWordWrap(this.wordWrap);
        }

        public override void HandleInput()
        {
            base.HandleInput();
            // The else-if chain applies at most one mode per call, with Left checked first when
            // several arrow keys go down together.
            if (AppState.IsDesktopPlatform())
            {
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.LeftArrow))
                {
                    this.ApplyDisplay(ConsolePanel.ViewMode.Left);
                }
                else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.RightArrow))
                {
                    this.ApplyDisplay(ConsolePanel.ViewMode.Right);
                }
                else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.UpArrow))
                {
                    this.ApplyDisplay(ConsolePanel.ViewMode.Up);
                }
                else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.DownArrow))
                {
                    this.ApplyDisplay(ConsolePanel.ViewMode.Down);
                }
            }
            // 如果日志有更新，重新布局日志
            if (this.logCounter != ConsoleLog.LogCounter)
            {
                this.logCounter = ConsoleLog.LogCounter;
                this.Text.SetText(ConsoleLog.GetLogTail(this.collapse));
                // Each rebuild raises the scroll to at least the bottom offset, which is text
                // height minus view height. A view scrolled up jumps back to the newest line. Text
                // 900 high in a 250-high view gives a scroll of at least 650.
                this.CanvasText.ScrollPosition.y = Math.Max(this.CanvasText.ScrollPosition.y, this.Text.rect.height - this.CanvasText.rect.height);
            }

        }

        /// <summary>
        /// Choosing the current mode again does nothing. Otherwise the panel gets panelSize along
        /// one axis and is stretched along the other by pinning both sides to 0 and clearing the
        /// size.
        /// </summary>
        private void ApplyDisplay(ConsolePanel.ViewMode display)
        {
            if (this.viewMode == display)
            {
                return;
            }
            this.viewMode = display;
            switch (this.viewMode)
            {
                case ConsolePanel.ViewMode.Up:
                    this.Canvas.Height = new float?(panelSize);
                    this.Canvas.Top = new float?(0f);
                    this.Canvas.Width = default(float?);
                    this.Canvas.Right = new float?(0f);
                    this.Canvas.Left = new float?(0f);
                    break;
                case ConsolePanel.ViewMode.Down:
                    this.Canvas.Height = new float?(panelSize);
                    this.Canvas.Bottom = new float?(0f);
                    this.Canvas.Width = default(float?);
                    this.Canvas.Right = new float?(0f);
                    this.Canvas.Left = new float?(0f);
                    break;
                case ConsolePanel.ViewMode.Left:
                    this.Canvas.Width = new float?(panelSize);
                    this.Canvas.Left = new float?(0f);
                    this.Canvas.Height = default(float?);
                    this.Canvas.Bottom = new float?(0f);
                    this.Canvas.Top = new float?(0f);
                    break;
                case ConsolePanel.ViewMode.Right:
                    this.Canvas.Width = new float?(panelSize);
                    this.Canvas.Right = new float?(0f);
                    this.Canvas.Height = default(float?);
                    this.Canvas.Bottom = new float?(0f);
                    this.Canvas.Top = new float?(0f);
                    break;
                default:
                    break;
            }
            // Re-applying both settings after the relayout resets logCounter, so the text is
            // rebuilt for the new size on the next HandleInput.
            this.Canvas.Invalidate();
            this.ApplyCollapse(this.collapse);
            this.ApplyWordWrap(this.wordWrap);
        }

        private void ApplyCollapse(bool value)
        {
            // The flag is passed to ConsoleLog.GetLogTail on the next rebuild, and the label ends
            // in "+" when it is on.
            collapse = value;
            logCounter = -1;
            ButtonCollapse.SetText((!value) ? "Collapse-" : "Collapse+");
        }

        private void ApplyWordWrap(bool value)
        {
            // Stores the flag and hands it to the text control in one step.
            Text.SetWordWrap(wordWrap = value);
            logCounter = -1;
            ButtonWordWrap.SetText((!value) ? "Wordwrap-" : "Wordwrap+");
        }

        private void OnCollapsePressed(Button button)
        {
            this.ApplyCollapse(!collapse);
        }

        private void OnWordWrapPressed(Button button)
        {
            this.ApplyWordWrap(!wordWrap);
        }

        private enum ViewMode
        {
            Up,
            Down,
            Left,
            Right
        }

    }
}
