/*
 * Toggle control built from XML whose icons and text colours cover six states: normal, hover and
 * pressed, each in unselected and selected form. The icon sits at the left and the caption follows
 * it. Buttons that share a non-empty GroupName anywhere in the control tree form a group.
 * Selecting one clears the others, and clicking a selected grouped button does not unselect it. A
 * button with no partner in the tree acts as a plain on/off toggle. The selection callback is
 * queued on RootNode.actions rather than run during drawing.
 */
using System;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public class RadioButton : TextControl
	{
        /// <summary>
        /// Queued through callOnChange after a click changes the selection, unless
        /// State.freezeContext is set.
        /// </summary>
        public Action<RadioButton> SelectedCallback;
        public string GroupName;
        /// <summary>
        /// Recomputed in Resize; until then it keeps the default false.
        /// </summary>
        public bool IsUngrouped;
        private bool _selected;
		
		private RadioButton(XmlNode node) : base (node, "toggle")
        {
            GuiReader.TryGetString(node, "groupName", out GroupName, string.Empty);
            GuiReader.TryGetBool(node, "selected", out _selected, false);
            
            // Each icon that fails to load keeps the style's existing background for that state.
            GuiReader.TryGetString(node, "upIcon", out var image, string.Empty);
            GuiReader.TryGetString(node, "overIcon", out var imageOver, string.Empty);
            GuiReader.TryGetString(node, "downIcon", out var imageDown, string.Empty);
            var tex2d = GuiHelper.LoadTextureFromSource(image, null);
            GuiStyle.normal.background = tex2d ?? GuiStyle.normal.background;
            GuiStyle.hover.background = GuiHelper.LoadTextureFromSource(imageOver, null) ?? GuiStyle.hover.background;
            GuiStyle.active.background = GuiHelper.LoadTextureFromSource(imageDown, null) ?? GuiStyle.active.background;

            GuiReader.TryGetString(node, "selectedUpIcon", out image, string.Empty);
            GuiReader.TryGetString(node, "selectedOverIcon", out imageOver, string.Empty);
            GuiReader.TryGetString(node, "selectedDownIcon", out imageDown, string.Empty);
            GuiStyle.onNormal.background = GuiHelper.LoadTextureFromSource(image, null) ?? GuiStyle.onNormal.background;
            GuiStyle.onHover.background = GuiHelper.LoadTextureFromSource(imageOver, null) ?? GuiStyle.onHover.background;
            GuiStyle.onActive.background = GuiHelper.LoadTextureFromSource(imageDown, null) ?? GuiStyle.onActive.background;
            GuiReader.TryGetString(node, "colorOver", out string colorOver, string.Empty);
            GuiReader.TryGetString(node, "colorDown", out string colorDown, string.Empty);
            GuiReader.TryGetString(node, "colorSel", out string colorSel, string.Empty);
            GuiReader.TryGetString(node, "colorSelOver", out string colorSelOver, string.Empty);
            GuiReader.TryGetString(node, "colorSelDown", out string colorSelDown, string.Empty);
            // Every state colour that is missing or fails to parse falls back to the normal text
            // colour.
            GuiStyle.hover.textColor = GuiHelper.ParseColorOr(colorOver, GuiStyle.normal.textColor);
            GuiStyle.active.textColor = GuiHelper.ParseColorOr(colorDown, GuiStyle.normal.textColor);
            GuiStyle.onNormal.textColor = GuiHelper.ParseColorOr(colorSel, GuiStyle.normal.textColor);
            GuiStyle.onHover.textColor = GuiHelper.ParseColorOr(colorSelOver, GuiStyle.normal.textColor);
            GuiStyle.onActive.textColor = GuiHelper.ParseColorOr(colorSelDown, GuiStyle.normal.textColor);
            // The normal icon's size sets the left and top border, and the left padding is the
            // icon width plus 5, so the caption starts just right of the icon.
            GuiStyle.border.left = GuiStyle.normal.background.width;
            GuiStyle.border.top = GuiStyle.normal.background.height;
            GuiStyle.padding.left = GuiStyle.normal.background.width + 5;
            GuiStyle.padding.right = GuiStyle.padding.bottom = GuiStyle.padding.top = 0;
            GuiStyle.overflow.left = 0;
            GuiStyle.alignment = TextAnchor.MiddleLeft;
            SetDefaultSize(57, 22);
		}
        public RadioButton(RadioButton orig) : base (orig)
        {
        }
        
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Assigning the current value does nothing; only a change to true on a grouped
                // button scans from the root to clear the rest of its group.
                if (_selected == value)
                    return;
                _selected = value;
                if (_selected && !IsUngrouped)
                    deselectForeignRadioButtons(GetRoot());
            }
        }
        
		public override void Draw()
		{
			base.Draw ();
			
			bool selected = UnityEngine.GUI.Toggle(rect, this.Selected, new GUIContent(base.Caption, tooltip), GuiStyle);
			
			// A grouped button reacts only when the toggle turns it on, so clicking an already
			// selected grouped button leaves it selected; an ungrouped button follows the toggle
			// both ways.
			if (selected && !this.Selected || (IsUngrouped && this.Selected != selected))
			{
				this.Selected = selected;
               
				// The callback is stored on RootNode.actions and runs later, outside this draw
				// call.
				if (SelectedCallback != null && !State.freezeContext)
					RootNode.actions = callOnChange;
			}
		}

		protected override void Resize(int width, int height)
		{
			base.Resize (width, height);

			// A button is treated as grouped only if another RadioButton with the same GroupName
			// exists somewhere under the root.
			IsUngrouped = string.IsNullOrEmpty(GroupName) || !hasGroupParent(this, GetRoot());
			// The negative overflow shrinks the painted background to the icon area. Example: rect
			// 100x22 with a 16x16 icon gives right -84 and top and bottom -3 each, so a 16x16 icon
			// sits vertically centred at the left.
			GuiStyle.overflow.right = -(int)(rect.width - GuiStyle.normal.background.width);
			GuiStyle.overflow.bottom = GuiStyle.overflow.top = -(int)((rect.height - GuiStyle.normal.background.height) / 2f);
		}
        
		public override string ToString ()
		{
		    return base.ToString () + " groupName " + GroupName;
		}
		
		public static Control Create(XmlNode node)
		{
			return node == null || node.Name != "mx:RadioButton" ? null : new RadioButton(node);
		}

	    /// <summary>
	    /// Searches the whole subtree depth first, including control itself, for a different
	    /// RadioButton with the same GroupName.
	    /// </summary>
	    private bool hasGroupParent(RadioButton origin, Control control)
	    {
	        RadioButton rb;
	        
	        return (rb = control as RadioButton) != null && rb != origin && rb.GroupName == origin.GroupName ||
	               control.controls.Any(c => hasGroupParent(origin, c));
	    }

	    /// <summary>
	    /// Walks every descendant of control and turns off each selected button in this group other
	    /// than this one; those setters change the value to false and so start no further scan.
	    /// </summary>
	    private void deselectForeignRadioButtons(Control control)
	    {
	        if (control == null || string.IsNullOrEmpty(GroupName) || IsUngrouped)
	            return;

	        foreach (var c in control.controls)
	        {
	            var rb = c as RadioButton;
	            if (rb != null && rb != this && rb.Selected && rb.GroupName == GroupName)
	                rb.Selected = false;

	            deselectForeignRadioButtons(c);
	        }
	    }

	    /// <summary>
	    /// Runs through RootNode.actions; the caller has already checked that SelectedCallback is
	    /// not null.
	    /// </summary>
	    private void callOnChange()
	    {
	        SelectedCallback(this);
	    }
	}
}
