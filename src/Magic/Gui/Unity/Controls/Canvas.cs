using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using System.Xml;
using b;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Container control built from "mx:Canvas" or "mx:Application" nodes. It shows a scroll view
    /// only when visible children reach past its rect. It can map Enter and Esc to buttons and fit
    /// a camera viewport to its rect.
    /// </summary>
    public class Canvas : global::b.ConsoleState
    {
        #region Data

        /// <summary>
        /// parameter that determines whether the scroller is enabled on the canvas or not
        /// </summary>
        public bool ScrollEnabled;

        /// <summary>
        /// enter button
        /// </summary>
        private Button enterButton;

        /// <summary>
        /// enter state
        /// </summary>
        private string enterState;

        /// <summary>
        /// exit button
        /// </summary>
        private Button exitButton;

        /// <summary>
        /// exit state
        /// </summary>
        private string exitState;

        /// <summary>
        /// camera associated if any
        /// </summary>
        private Camera cam;

        /// <summary>
        /// is the scroll view shown
        /// </summary>
        private bool display;

        /// <summary>
        /// Does the container image maintain its aspect-ratio when its graphic contents change in dimension?
        /// </summary>
        private string maintainAspectRatio;

        /// <summary>
        /// scrollbar position
        /// </summary>
        public Vector2 ScrollPosition = Vector2.zero;

        /// <summary>
        /// custom skins on scrollbars
        /// </summary>
        private GUIStyle cuHorBarSkin;
        private GUIStyle cuHorThumbSkin;

        /// <summary>
        /// custom skins on scrollbars
        /// </summary>
        private GUIStyle cuVerBarSkin;
        private GUIStyle cuVerThumbSkin;

        /// <summary>
        /// if custom skin then retain its dimension
        /// </summary>
        private int customHorThumbHeight = -1;
        private int customVerThumbWidth = -1;

        /// <summary>
        /// visible scroll area.  Only change on creation. This is NOT necessarily the screen area
        /// </summary>
        private Rect scrollSize;

        #endregion

        #region Constructor

        /// <summary>
        /// Main constructor
        /// </summary>
        private Canvas(XmlNode node)
            : base(node)
        {
            // With no node, every field keeps its default and ScrollEnabled stays false, so the
            // canvas never scrolls.
            if (node == null)
                return;

            //Horizontal scrolling is off by default
            string horizontalScrollPolicy;
            GuiReader.TryGetString(node, "horizontalScrollPolicy", out horizontalScrollPolicy, "off");

            //Vertical scrolling is off by default
            string verticalScrollPolicy;
            GuiReader.TryGetString(node, "verticalScrollPolicy", out verticalScrollPolicy, "off");

            //enter button
            GuiReader.TryGetString(node, "enterState", out enterState, string.Empty);

            //esc button
            GuiReader.TryGetString(node, "exitState", out exitState, string.Empty);

            //preserve aspect ratio
            GuiReader.TryGetString(node, "maintainAspectRatio", out maintainAspectRatio, string.Empty);

            //does this canvas have an associated camera?
            String targetCamera;
            GuiReader.TryGetString(node, "camera", out targetCamera, string.Empty);

            //scrolling on?
            this.ScrollEnabled = horizontalScrollPolicy == "on" || verticalScrollPolicy == "on";

            // Only the exact, case-sensitive value "on" turns scrolling on. Any other policy value
            // counts as off. Either axis being "on" loads custom styles for both axes.
            if (this.ScrollEnabled)
            {

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Clear();
                //horizontal bar thumb
                Texture2D thUp = this.getTexture(node, "horizontalScrollBarStyleName", "thumbUpSkin", dict);
                Texture2D thOv = this.getTexture(node, "horizontalScrollBarStyleName", "thumbOverSkin", dict);
                Texture2D thDw = this.getTexture(node, "horizontalScrollBarStyleName", "thumbDownSkin", dict);

                if (thUp != null || thOv != null || thDw != null)
                {
                    this.cuHorThumbSkin = GuiHelper.GetStyle("horizontalscrollbarthumb");

                    // A missing hover or down texture falls back to the up texture, then to the
                    // style's existing background.
                    this.cuHorThumbSkin.normal.background = thUp ?? this.cuHorThumbSkin.normal.background;
                    this.cuHorThumbSkin.hover.background = thOv ?? thUp ?? this.cuHorThumbSkin.hover.background;
                    this.cuHorThumbSkin.active.background = thDw ?? thUp ?? this.cuHorThumbSkin.active.background;

                    GuiHelper.ApplyScaleGrid(dict, thUp, this.cuHorThumbSkin.border);
                    //make dimension of customHorThumbHeight
                    this.customHorThumbHeight = this.cuHorThumbSkin.normal.background.height;
                    // Padding and overflow are zeroed so the thumb takes only the size set later
                    // through fixedHeight.
                    this.cuHorThumbSkin.padding.bottom = this.cuHorThumbSkin.padding.top =
                    this.cuHorThumbSkin.padding.right = this.cuHorThumbSkin.padding.left = 0;
                    this.cuHorThumbSkin.overflow.bottom = this.cuHorThumbSkin.overflow.top =
                    this.cuHorThumbSkin.overflow.right = this.cuHorThumbSkin.overflow.left = 0;
                }

                //horizontal bar
                thUp = this.getTexture(node, "horizontalScrollBarStyleName", "trackSkin", dict);
                // The track height raises customHorThumbHeight to the larger of the thumb and
                // track, and LayoutContent scales both styles to that one value. Example: thumb 12
                // px and track 16 px give 16.
                if (thUp != null)
                {
                    this.cuHorBarSkin = GuiHelper.GetStyle("horizontalscrollbar");

                    this.cuHorBarSkin.normal.background = thUp;

                    GuiHelper.ApplyScaleGrid(dict, thUp, this.cuHorBarSkin.border);
                    //make dimension of customHorThumbHeight
                    this.customHorThumbHeight = Math.Max(thUp.height, this.customHorThumbHeight);
                }

                #region vertical

                //vertical bar thumb
                dict.Clear();
                thUp = this.getTexture(node, "verticalScrollBarStyleName", "thumbUpSkin", dict);
                thOv = this.getTexture(node, "verticalScrollBarStyleName", "thumbOverSkin", dict);
                thDw = this.getTexture(node, "verticalScrollBarStyleName", "thumbDownSkin", dict);

                if (thUp != null || thOv != null || thDw != null)
                {
                    this.cuVerThumbSkin = GuiHelper.GetStyle("verticalscrollbarthumb");

                    this.cuVerThumbSkin.normal.background = thUp ?? this.cuVerThumbSkin.normal.background;
                    this.cuVerThumbSkin.hover.background = thOv ?? thUp ?? this.cuVerThumbSkin.hover.background;
                    this.cuVerThumbSkin.active.background = thDw ?? thUp ?? this.cuVerThumbSkin.active.background;

                    GuiHelper.ApplyScaleGrid(dict, thUp, this.cuVerThumbSkin.border);
                    //make dimension of customVerThumbWidth
                    this.customVerThumbWidth = this.cuVerThumbSkin.normal.background.width;
                    this.cuVerThumbSkin.padding.bottom = this.cuVerThumbSkin.padding.top =
                    this.cuVerThumbSkin.padding.right = this.cuVerThumbSkin.padding.left = 0;
                    this.cuVerThumbSkin.overflow.bottom = this.cuVerThumbSkin.overflow.top =
                    this.cuVerThumbSkin.overflow.right = this.cuVerThumbSkin.overflow.left = 0;
                }

                dict.Clear();
                //vertival bar
                thUp = this.getTexture(node, "verticalScrollBarStyleName", "trackSkin", dict);
                // Same rule as the horizontal track, on width. Thumb 10 px and track 14 px give
                // 14.
                if (thUp != null)
                {
                    this.cuVerBarSkin = GuiHelper.GetStyle("verticalscrollbar");

                    this.cuVerBarSkin.normal.background = thUp;

                    GuiHelper.ApplyScaleGrid(dict, thUp, this.cuVerBarSkin.border);
                    //make dimension of customVerThumbWidth
                    this.customVerThumbWidth = Math.Max(thUp.width, this.customVerThumbWidth);
                }
                #endregion
            }

            // The camera is looked up by GameObject name only once, here. If it is not found or
            // has no Camera, an error is logged and cam stays null, so layout never touches a
            // viewport.
            if (!string.IsNullOrEmpty(targetCamera))
            {
                GameObject gameObject = GameObject.Find(targetCamera);
                if (gameObject != null)
                {
                    this.cam = gameObject.GetComponent<Camera>();
                }
                if (this.cam == null)
                {
                    AppLog.Error(LogCat.GUI, "Failed to get camera '" + targetCamera + "' for canvas '" + this.id + "'", null);
                }
            }
        }

        /// <summary>
        /// clone constructor
        /// </summary>
        public Canvas(Canvas proto)
            : base(proto)
        {

        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shift the children of this canvas by the given X offset.
        /// </summary>
        public override void ShiftX(float offsetX)
        {
            // scrollSize moves with the children so the scroll content rect keeps covering them.
            base.ShiftX(offsetX);
            this.scrollSize.x += offsetX;
        }

        /// <summary>
        /// Shift the children of this canvas by the given Y offset.
        /// </summary>
        public override void ShiftY(float offsetY)
        {
            base.ShiftY(offsetY);
            this.scrollSize.y += offsetY;
        }

        #endregion

        #region virtual methods

        /// <summary>
        /// method that executes after parent bounds are set
        /// Used to fine tune the bounds given parent dimensions
        /// </summary>
        protected override void ApplyAspectRatio(float parentWidth, float parentHeight)
        {
            base.ApplyAspectRatio(parentWidth, parentHeight);

            // Forced bounds take priority. Only "height", "width" and "both" change the rect; any
            // other non-empty value does nothing. With "both" and equal aspect ratios, neither
            // branch runs.
            if (!String.IsNullOrEmpty(this.maintainAspectRatio) && !this.forcedBoundsActive)
            {
                //canvas dimension
                float canvasARatio = this.getNativeDim().width / this.getNativeDim().height;
                //container dimension
                float containerARatio = this.parent.rect.width / this.parent.rect.height;

                //compare aspect ratios
                if (this.maintainAspectRatio == "height"
                    || ((this.maintainAspectRatio == "both") && (containerARatio > canvasARatio)))
                {
                    //base on height
                    float width = this.getNativeDim().width / this.getNativeDim().height * this.rect.height;
                    //keep centered if centered horizontally, else keep the right edge if pinned right
                    if (this.getHorizontalCenter() != null)
                    {
                        // Moves x by half the width change. Example: native 400x200, rect 800x300
                        // gives width 600 and x += 100.
                        this.rect.x += this.rect.width / 2 - width / 2;
                    }
                    else if (this.getRight() != null)
                    {
                        // A right-pinned canvas keeps its right edge fixed and shrinks or grows to
                        // the left.
                        this.rect.x = (this.rect.x + this.rect.width) - width;
                    }
                    this.rect.width = width;
                }
                else if (this.maintainAspectRatio == "width"
                    || ((this.maintainAspectRatio == "both") && (containerARatio < canvasARatio)))
                {
                    //base on width
                    float height = this.getNativeDim().height / this.getNativeDim().width * this.rect.width;
                    //keep centered if centered vertically, else keep the bottom edge if pinned bottom
                    if (this.getVerticalCenter() != null)
                    {
                        this.rect.y += this.rect.height / 2 - height / 2;
                    }
                    else if (this.getBottom() != null)
                    {
                        // A bottom-pinned canvas keeps its bottom edge fixed.
                        this.rect.y = (this.rect.y + this.rect.height) - height;
                    }
                    this.rect.height = height;
                }
            }
        }

        /// <summary>
        /// method that handles an event
        /// </summary>
        protected override void HandleShortcut(object evt, ref bool dirty)
        {
            //
            //      Handle special case events
            //
            //  ESC
            if ((evt is KeyEvent) && Input.GetKeyUp(KeyCode.Escape) && (this.getScreen().overlays.Count == 0) && (this.exitButton != null) && this.exitButton.IsActive && (this.exitButton.Visible) && (this.exitButton.OnClick != null))
            {
                // dirty is set before the handler runs. Esc fires only when the screen has no
                // overlays; Enter has no such check.
                dirty = true;
                this.exitButton.OnClick.Invoke(this.exitButton);
            }
            //  ENTER
            if ((evt is KeyEvent) && (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return)) && (this.enterButton != null) && this.enterButton.IsActive && (this.enterButton.Visible) && (this.enterButton.OnClick != null))
            {
                dirty = true;
                this.enterButton.OnClick.Invoke(this.enterButton);
            }
        }

        /// <summary>
        /// method that executes before display
        /// </summary>
        public override void BeginContent()
        {
            base.BeginContent();

            // BeginScrollView is called only while display is true. EndContent tests the same
            // flag, so display must not change between the two calls.
            if (this.display)
            {
                //swap skins
                GUIStyle hrbar = GUI.skin.horizontalScrollbar;
                GUIStyle hrbarthumb = GUI.skin.horizontalScrollbarThumb;
                GUIStyle vebar = GUI.skin.verticalScrollbar;
                GUIStyle vebarthumb = GUI.skin.verticalScrollbarThumb;
                // The global skin is swapped only around BeginScrollView so that the thumbs use
                // the custom styles. A null custom style keeps the current one.
                GUI.skin.horizontalScrollbar = this.cuHorBarSkin ?? hrbar;
                GUI.skin.horizontalScrollbarThumb = this.cuHorThumbSkin ?? hrbarthumb;
                GUI.skin.verticalScrollbar = this.cuVerBarSkin ?? vebar;
                GUI.skin.verticalScrollbarThumb = this.cuVerThumbSkin ?? vebarthumb;

                //start scrolling
                this.ScrollPosition = GUI.BeginScrollView(this.rect, this.ScrollPosition, this.scrollSize, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar);

                //revert skins
                GUI.skin.horizontalScrollbar = hrbar;
                // Restoring the skin stops the custom scrollbars from leaking into controls drawn
                // later.
                GUI.skin.horizontalScrollbarThumb = hrbarthumb;
                GUI.skin.verticalScrollbar = vebar;
                GUI.skin.verticalScrollbarThumb = vebarthumb;
            }
        }

        /// <summary>
        /// method that executes after display
        /// </summary>
        protected override void EndContent()
        {
            base.EndContent();

            if (this.display)
            {
                GUI.EndScrollView();
            }
        }

        /// <summary>
        /// method that recursively precalculates the outer dimensions of a control
        /// </summary>
        protected override void LayoutContent(int parentWidth, int parentHeight)
        {
            // Under forced bounds the custom bar sizes are left as they are.
            if (!this.forcedBoundsActive)
            {
                //alter sizes
                if (this.customHorThumbHeight != -1)
                {
                    if (this.cuHorThumbSkin != null)
                    {
                        // Scales the bar thickness from native to current size. Example: 16 px
                        // bar, native height 600, rect height 300 gives fixedHeight 8.
                        this.cuHorThumbSkin.fixedHeight = this.customHorThumbHeight * this.rect.height / this.getNativeDim().height;
                    }
                    if (this.cuHorBarSkin != null)
                    {
                        this.cuHorBarSkin.fixedHeight = this.customHorThumbHeight * this.rect.height / this.getNativeDim().height;
                    }
                }

                if (this.customVerThumbWidth != -1)
                {
                    if (this.cuVerThumbSkin != null)
                    {
                        // The vertical bar scales with width in the same way as the horizontal bar
                        // scales with height.
                        this.cuVerThumbSkin.fixedWidth = this.customVerThumbWidth * this.rect.width / this.getNativeDim().width;
                    }
                    if (this.cuVerBarSkin != null)
                    {
                        this.cuVerBarSkin.fixedWidth = this.customVerThumbWidth * this.rect.width / this.getNativeDim().width;
                    }
                }
            }

            // Children are laid out first, so Relayout measures their final rects. Relayout passes
            // no position, so every layout resets the scroll position.
            base.LayoutContent(parentWidth, parentHeight);

            //update scroll state
            this.Relayout();

            // The button is resolved here rather than in the constructor, by id from the root. The
            // id is cleared after one attempt, so a miss is logged once and never retried. After
            // this, ToString no longer shows the id.
            if (this.enterButton == null && !string.IsNullOrEmpty(this.enterState))
            {
                this.enterButton = this.GetRoot().GetControlById<Button>(this.enterState);
                if (this.enterButton == null)
                {
                    AppLog.Error(LogCat.GUI, String.Format("Failed to set '{0}' as button enter for canvas '{1}'", this.enterState, this.id), null);
                }
                this.enterState = string.Empty;

            }

            if (this.exitButton == null && !string.IsNullOrEmpty(this.exitState))
            {
                this.exitButton = this.GetRoot().GetControlById<Button>(this.exitState);
                if (this.exitButton == null)
                {
                    AppLog.Error(LogCat.GUI, String.Format("Failed to set '{0}' as button esc for canvas '{1}'", this.exitState, this.id), null);
                }
                this.exitState = string.Empty;
            }

            //
            //          runtime controls
            ////////////////////////////////////////
            //update camera rendering area to match container
            if (this.cam != null)
            {
                //activate
                this.cam.orthographic = true;
                //set the rect
                this.cam.rect = new Rect(this.rect.x / Screen.width, 1 - (this.rect.y + this.rect.height) / Screen.height, this.rect.width / Screen.width, this.rect.height / Screen.height);
            }
        }


        /// <summary>
        /// provides a string representation
        /// </summary>
        public override string ToString()
        {
            // Enter and exit appear only while their ids are still unresolved.
            return base.ToString()
                + (" scrolling " + this.ScrollEnabled.ToString().ToLower())
                + (this.enterState.Length > 0 ? " enter " + this.enterState : string.Empty)
                + (this.exitState.Length > 0 ? " exit " + this.exitState : string.Empty)
                + (" maintainAR " + this.maintainAspectRatio.ToLower());
        }
        #endregion

        #region static interface

        /// <summary>
        /// Attempts to parse the passed node to a control.  Returns null if depicted control is not a canvas
        /// </summary>
        public static Control Create(XmlNode node)
        {
            if (node != null)
            {
                // Any other node name gives null, so the caller can try another control type.
                if (node.Name == "mx:Canvas" || node.Name == "mx:Application")
                {
                    return new Canvas(node);
                }
            }
            return null;
        }
        #endregion

        #region non-virtual methods

        /// <summary>
        /// snap view to bottom
        /// </summary>
        public void ScrollToEnd()
        {
            if (!this.display)
                return;
            //find extremities of all children
            Vector2 high = new Vector2(float.MinValue, float.MinValue);
            Vector2 low = new Vector2(float.MaxValue, float.MaxValue);
            // Scrolls so the lowest child edge meets the bottom of the view. Example: rect.y 100,
            // height 200, low.y 100, high.y 600 gives (100-100)+(600-100)-200 = 300.
            findExtremities(this, ref low, ref high, true);
            //base scrollArea to bottom
            this.ScrollPosition.y = this.rect.y - low.y + (high.y - low.y) - this.rect.height;
        }

        /// <summary>
        /// snap view to top
        /// </summary>
        public void ScrollToStart()
        {
            if (!this.display)
                return;
            //find extremities of all children
            Vector2 high = new Vector2(float.MinValue, float.MinValue);
            Vector2 low = new Vector2(float.MaxValue, float.MaxValue);
            // Scrolls to the offset between the canvas top and the topmost content edge.
            findExtremities(this, ref low, ref high, true);
            //base scrollArea to top
            this.ScrollPosition.y = this.rect.y - low.y;
        }

        /// <summary>
        /// recalculate the display boundaries for the canvas
        /// </summary>
        public void Relayout()
        {
            this.UpdateScrollState(null);
        }


        /// <summary>
        /// recalculate the display boundaries for the canvas
        /// </summary>
        public void UpdateScrollState(Vector2? scrollPosition)
        {
            // When scrolling is disabled, display stays false and nothing is ever drawn in a
            // scroll view.
            if (!this.ScrollEnabled)
                return;

            //find extremities of all children
            Vector2 high = new Vector2(float.MinValue, float.MinValue);
            Vector2 low = new Vector2(float.MaxValue, float.MaxValue);
            // The canvas itself is passed with ignoreWidth, so its origin counts toward low but
            // its own far edges never count toward high. Content can therefore be smaller than the
            // canvas.
            findExtremities(this, ref low, ref high, true);

            // low never exceeds the canvas origin, so a child starting left of or above the
            // canvas, or ending past its right or bottom edge, turns on the scroll view. If there
            // are no visible children, display is false.
            this.display = (
                   (this.rect.x > low.x)
                || (this.rect.y > low.y)
                || (this.rect.x + this.rect.width < high.x)
                || (this.rect.y + this.rect.height < high.y));
            if (this.display)
            {
                // When display is false, ScrollPosition and scrollSize keep their last values.
                this.ScrollPosition = !scrollPosition.HasValue ? new Vector2(this.rect.x - low.x, this.rect.y - low.y) : scrollPosition.Value;
                this.scrollSize = new Rect(low.x, low.y, (high.x - low.x), (high.y - low.y));
            }
        }

        /// <summary>
        /// recursively find exltremities from x and y
        /// </summary>
        private static void findExtremities(Control parent, ref Vector2 low, ref Vector2 high, bool ignoreWidth)
        {
            // An invisible control's whole subtree is skipped, even if some descendants are
            // visible.
            if (!parent.Visible)
                return;
            //first evaluate parent
            low.x = Mathf.Min(parent.rect.x, low.x);
            low.y = Mathf.Min(parent.rect.y, low.y);
            //eval far edges unless ignored
            if (!ignoreWidth)
            {
                high.x = Mathf.Max(parent.rect.x + parent.rect.width, high.x);
                high.y = Mathf.Max(parent.rect.y + parent.rect.height, high.y);
            }
            //eval all children
            foreach (Control child in parent.controls)
            {
                findExtremities(child, ref low, ref high, false);
            }
        }

        /// <summary>
        /// gets skins
        /// </summary>
        private Texture2D getTexture(XmlNode node, string styleAttribute, string property, Dictionary<string, string> dict)
        {
            string source;
            // styleAttribute is reused to receive the style name. With no such attribute on the
            // node, no texture is loaded and null is returned.
            if (GuiReader.TryGetString(node, styleAttribute, out styleAttribute, String.Empty))
            {
                GuiReader.TryGetStyleValue(styleAttribute, property, out source);
                return GuiHelper.LoadTextureFromSource(source, dict);
            }
            return null;
        }

        #endregion
    }
}
