/*
 * Lays out a table of controls from XML: a Grid holds GridRow children, and each row holds
 * GridItem children. AddChild rejects any other child with a warning and links each accepted row
 * to the row added before it. Layout sums the rows' height values and the first row's item width
 * values into four totals, and counts a gap for each valued entry after the first. GridRow and
 * GridItem layouts read these totals, the gaps and their previous sibling's rect. For that reason
 * the Grid must be laid out before its rows, and each row before its items.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using b;

namespace Magic.Gui.Unity.Controls
{
    public class Grid : Control
    {
        /// <summary>
        /// Pixel spacing between neighbouring items and between neighbouring rows, read from the
        /// XML and 0 when absent; GridItem and GridRow layouts add them when placing themselves
        /// after their previous sibling.
        /// </summary>
        private float horizontalGap;
        private float verticalGap;

        /// <summary>
        /// Reached through Create only for an "mx:Grid" element; a null node leaves both gaps at 0.
        /// </summary>
        private Grid(XmlNode node) : base(node)
        {
            if (node == null)
                return;

            GuiReader.TryGetFloat(node, "horizontalGap", out horizontalGap, 0);
            GuiReader.TryGetFloat(node, "verticalGap", out verticalGap, 0);
        }
        public Grid(Grid orig)
            : base(orig)
        {
        }

        /// <summary>
        /// Total percent width of the first row
        /// </summary>
        public float PercentWidthTotal
        {
            get;
            private set;
        }
        /// <summary>
        /// Total fixed width (incl. horizontal gap)
        /// </summary>
        public float FixedWidthTotal
        {
            get;
            private set;
        }
        /// <summary>
        /// Total fixed height (incl. vertical gap)
        /// </summary>
        public float FixedHeightTotal
        {
            get;
            private set;
        }
        /// <summary>
        /// Total percent height
        /// </summary>
        public float PercentHeightTotal
        {
            get;
            private set;
        }
        public float HorizontalGap
        {
            get
            {
                return horizontalGap;
            }
        }
        public float VerticalGap
        {
            get
            {
                return verticalGap;
            }
        }

        protected override bool IsFlexible
        {
            get
            {
                return false;
            }
        }

        public override void AddChild(Control c)
        {
            GridRow gridRow = c as GridRow;
            if (gridRow != null)
            {
                // The new row is linked to the last control already held, so GridRow.Layout can
                // stack it directly below that row; the first row gets null and starts at the
                // grid's top.
                gridRow.PreviousRow = controls.Count <= 0 ? null : controls[controls.Count - 1] as GridRow;
                base.AddChild(gridRow);
            }
            else
                AppLog.Warning(LogCat.GUI, string.Format("'{0}' needs to be a GridRow to be able to be added to a Grid ('{1}')", c.id, id));
        }
        /// <summary>
        /// Recomputed on every pass from zero. A row's height counts as a percent when fixedHeight
        /// is true and as pixels otherwise. Example: row 0 is 30 with fixedHeight, row 1 is 50
        /// without it, and VerticalGap is 5; that gives PercentHeightTotal 30 and FixedHeightTotal
        /// 50 + 5 = 55.
        /// </summary>
        protected override void Layout(float width, float height)
        {
            base.Layout(width, height);

            PercentWidthTotal = 0;
            FixedHeightTotal = 0;
            FixedWidthTotal = 0;
            PercentHeightTotal = 0;

            for (int i = 0; i < controls.Count; ++i)
            {
                if (controls[i].heightPercent.HasValue)
                {
                    if (controls[i].fixedHeight)
                        PercentHeightTotal += controls[i].heightPercent.Value;
                    else
                        FixedHeightTotal += controls[i].heightPercent.Value;
                    if (i > 0)
                        FixedHeightTotal += VerticalGap;
                }
                // Only the first row's items are summed for width, because GridRow.AddChild copies
                // each column's width settings down from the row above, so row 0 holds the widths
                // of every column.
                if (i == 0)
                {
                    for (int j = 0; j < controls[i].controls.Count; ++j)
                        if (controls[i].controls[j].widthPercent.HasValue)
                        {
                            if (controls[i].controls[j].fixedWidth)
                                PercentWidthTotal += controls[i].controls[j].widthPercent.Value;
                            else
                                FixedWidthTotal += controls[i].controls[j].widthPercent.Value;
                            // A gap is counted before each valued item after the first, so the
                            // pixel total also holds the space the gaps take up.
                            if (j > 0)
                                FixedWidthTotal += HorizontalGap;
                        }
                }
            }
        }

        public override string ToString()
        {
            return base.ToString() + " hGap " + HorizontalGap + " vGap " + VerticalGap;
        }

        public static Control Create(XmlNode node)
        {
            return node != null && node.Name == "mx:Grid" ? new Grid(node) : null;
        }
    }
}
