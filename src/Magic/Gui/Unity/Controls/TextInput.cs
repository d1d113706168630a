/*
 * Single-line text or password field read from an "mx:TextInput" node, with optional skins,
 * padding, cursor colour and selection colour. Draw renders the field and cleans each edit: digits
 * only, or no newlines, then capped at MaxChars. It remembers which keyboard control was being
 * edited, and when focus later leaves that control, Submitted fires. Pressing Enter while focused
 * queues a click on the button named by enterState, which Resize looks up once from the root.
 * IsValid checks the caption length against MinChars and MaxChars.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
    using UnityEngine;

    public class TextInput : TextControl
    {
        // PUBLIC MEMBERS

        public Action<TextInput> Submitted;
        public string Constrain;
        public bool DisplayAsPassword;

        public bool ForceFocus;
        public int MaxChars;
        public int MinChars;

        // PRIVATE MEMBERS

        private Button enterButton;
        private string enterState;
        private Color? guiColor;
        /// <summary>
        /// Keyboard control id captured at the first edit; a non-null value means an edit is
        /// waiting to be submitted.
        /// </summary>
        private int? keyboardControlInt;
        private Color? selectionColor;

        // CONSTRUCTORS

        private TextInput(XmlNode node) : base(node, "textfield")
        {
            if (node == null) return;

            GuiReader.TryGetBool(node, "displayAsPassword", out DisplayAsPassword, false);
            GuiReader.TryGetString(node, "enterState", out enterState, string.Empty);
            GuiReader.TryGetInt(node, "minChars", out MinChars, 0);
            GuiReader.TryGetInt(node, "maxChars", out MaxChars, int.MaxValue);
            GuiReader.TryGetString(node, "constrain", out Constrain, string.Empty);

            string selectedColor;
            GuiReader.TryGetString(node, "selectedColor", out selectedColor, string.Empty);
            string cursorColor;
            GuiReader.TryGetString(node, "cursorColor", out cursorColor, string.Empty);
            string selectionColorValue;
            GuiReader.TryGetString(node, "selectionColor", out selectionColorValue, string.Empty);

            // Field text is centred vertically; the horizontal part of the markup alignment is
            // kept for left and center.
            GuiStyle.alignment = GuiStyle.alignment == TextAnchor.UpperLeft ? TextAnchor.MiddleLeft
                : GuiStyle.alignment == TextAnchor.UpperCenter ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;

            if (!string.IsNullOrEmpty(selectedColor))
            {
                GuiStyle.hover.textColor = GuiStyle.onNormal.textColor =
                    GuiStyle.focused.textColor = GuiHelper.ParseColor(selectedColor);
            }

            if (!string.IsNullOrEmpty(cursorColor))
            {
                guiColor = GuiHelper.ParseColor(cursorColor);
            }

            if (!string.IsNullOrEmpty(selectionColorValue))
            {
                selectionColor = GuiHelper.ParseColor(selectionColorValue);
            }
            float? paddingLeft;
            GuiReader.TryGetNullableFloat(node, "paddingLeft", out paddingLeft, null);
            float? paddingRight;
            GuiReader.TryGetNullableFloat(node, "paddingRight", out paddingRight, null);

            GuiStyle.padding.left = (int) (paddingLeft.HasValue ? paddingLeft.Value : GuiStyle.padding.left);
            GuiStyle.padding.right = (int) (paddingRight.HasValue ? paddingRight.Value : GuiStyle.padding.right);

            // LoadTextureFromSource fills this, and it is used only to set the border of the
            // normal skin.
            var scaleGrid = new Dictionary<string, string>();
            string borderSkin, focusSkin;
            GuiReader.TryGetString(node, "borderSkin", out borderSkin, string.Empty);
            GuiReader.TryGetString(node, "focusSkin", out focusSkin, string.Empty);
            var border = GuiHelper.LoadTextureFromSource(borderSkin, scaleGrid);
            var focus = GuiHelper.LoadTextureFromSource(focusSkin, scaleGrid);
            // A missing skin keeps the style's existing background. The focus skin is shared by
            // the hover, focused and onNormal states.
            GuiStyle.normal.background = border ?? GuiStyle.normal.background;
            GuiStyle.hover.background = focus ?? GuiStyle.hover.background;
            GuiStyle.focused.background = focus ?? GuiStyle.focused.background;
            GuiStyle.onNormal.background = focus ?? GuiStyle.onNormal.background;
            if (border != null)
            {
                GuiHelper.ApplyScaleGrid(scaleGrid, border, GuiStyle.border);
            }

            SetDefaultSize(160, 22);
        }

        public TextInput(TextInput other) : base(other)
        {
        }

        protected override bool IsFocusable { get { return false; } }

        public override void Draw()
        {
            base.Draw();

            Color? cursorColor = null;
            Color? selectTextColor = null;

            // The scene's settings are saved so the shared GUI skin can be put back after this
            // field draws, leaving other controls with their own colours.
            if (guiColor.HasValue || selectionColor.HasValue)
            {
                cursorColor = global::b.AppState.Get().CanvasScene.settings.cursorColor;
                selectTextColor = global::b.AppState.Get().CanvasScene.settings.selectionColor;
                GUI.skin.settings.cursorColor = guiColor ?? GUI.skin.settings.cursorColor;
                GUI.skin.settings.selectionColor = selectionColor ?? GUI.skin.settings.selectionColor;
            }
            // This avoids passing a null string to the IMGUI field.
            if (Caption == null) StoreCaption(string.Empty);
            var text = DisplayAsPassword ? GUI.PasswordField(rect, Caption, '*', GuiStyle) : GUI.TextField(rect, Caption, GuiStyle);
            if (text != Caption)
            {
                StoreCaption(text);
                if (!keyboardControlInt.HasValue)
                    keyboardControlInt = GUIUtility.keyboardControl;
                
                // Example: typing "a1b2" with constrain "digits" stores "12"; with MaxChars 3,
                // "12345" becomes "123".
                if (Constrain == "digits" && !string.IsNullOrEmpty(Caption))
                {
                    StoreCaption(Regex.Replace(Caption, @"\D", string.Empty));
                }
                else if (!string.IsNullOrEmpty(Caption))
                {
                    StoreCaption(Caption.Replace("\n", string.Empty));
                }
                if (Caption != null && Caption.Length > MaxChars)
                {
                    StoreCaption(Caption.Substring(0, MaxChars));
                }
            }
            else if (keyboardControlInt.HasValue)
            {
                // The text did not change this frame and keyboard focus has moved away, so the
                // pending edit counts as submitted. Submitted fires once, and the id is cleared
                // before it fires.
                if (GUIUtility.keyboardControl != keyboardControlInt.Value)
                {
                    keyboardControlInt = null;
                    if (Submitted != null) Submitted(this);
                }
            }
            
            // Both values are set together above, so this restores exactly what was saved.
            if (cursorColor.HasValue && selectTextColor.HasValue)
            {
                GUI.skin.settings.cursorColor = cursorColor.Value;
                GUI.skin.settings.selectionColor = selectTextColor.Value;
            }

            // these are the checks for the Enter key, pressed while this text field is focused
            if (GUIUtility.keyboardControl == keyboardControlInt &&
                keyboardControlInt != null &&
                Event.current.type == EventType.KeyUp &&
                (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return)))
            {
                if (enterButton != null && enterButton.IsActive && enterButton.OnClick != null)
                {
                    // The click runs from the root's late-update delegate rather than inside Draw,
                    // and only when the button is active and has a handler.
                    RootNode.delegateOnLateUpdate = SimulateButtonPress;
                }
            }
        }

        protected override void Resize(int width, int height)
        {
            base.Resize(width, height);
            // The lookup needs the whole control tree, so it waits for a resize. enterState is
            // cleared afterwards, so a failed lookup is not retried.
            if (enterButton == null && !string.IsNullOrEmpty(enterState))
            {
                enterButton = GetRoot().GetControlById<Button>(enterState);
                if (enterButton == null)
                {
                    global::b.AppLog.Log(LogCat.GUI, string.Format("Failed to set '{0}' as button enter for input '{1}'", enterState, id), null);
                }
                enterState = string.Empty;
            }
        }

        // PUBLIC METHODS

        public override string ToString()
        {
            // Once Resize has cleared enterState, the "enter" part no longer appears.
            return base.ToString() + " password " + DisplayAsPassword.ToString().ToLower() + (enterState.Length > 0 ? " enter " + enterState : string.Empty);
        }

        // PUBLIC STATIC METHODS

        public static Control Create(XmlNode node)
        {
            return (node == null || node.Name != "mx:TextInput") ? null : new TextInput(node);
        }

        public bool IsValid()
        {
            // With the defaults 0 and int.MaxValue, any non-null caption is valid.
            return (Caption != null && Caption.Length >= MinChars && Caption.Length <= MaxChars);
        }

        // PRIVATE METHODS

        private void SimulateButtonPress()
        {
            // Relies on enterButton having been non-null with a handler when Draw queued this.
            enterButton.OnClick(enterButton);
        }
    }
}
