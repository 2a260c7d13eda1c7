/*
 * Adds an "Update" button strip beneath a Grasshopper component's box and turns a left click on it
 * into a fresh solution of the owning update-project component. Layout grows the box and stores
 * the button rectangle, and Render draws the button on top of the base body. The two mouse
 * handlers split one click: a press over the button marks it pressed and captures the mouse, and a
 * release over it hands the work to the component on the Rhino UI thread. For other owners the box
 * keeps its base size and the button rectangle stays at its default.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino;
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper.AccountComponents
{
    /// <summary>
    /// Custom attributes for specific GH components for project use cases.
    /// Rendering a custom button which can be used to update the project.
    /// </summary>
    public class MELREZA_UpdateProject_Attributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Set by a left press inside the button and cleared only after a release on it has run the
        /// update; it picks the grey palette while held.
        /// </summary>
        private bool _isUpdateButtonPressed;
        private RectangleF _updateButtonBounds;

        public MELREZA_UpdateProject_Attributes(GH_Component owner) : base(owner)
        {
        }

        protected override void Layout()
        {
            base.Layout();

            if (Owner is MELREZA_UpdateProject_Component)
            {
                var rec0 = GH_Convert.ToRectangle(Bounds);
                // Example: a base box 100 high becomes 130, with the button strip covering the
                // last 30 units.
                rec0.Height += 30;
                Bounds = rec0;

                var rec1 = rec0;
                rec1.Y = rec1.Bottom - 30;
                rec1.Height = 30;
                // Inflate(-5, -5) pulls each edge in by 5, leaving a 20-high button inset from the
                // box edges.
                rec1.Inflate(-5, -5);

                _updateButtonBounds = rec1;
            }
        }

        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects)
            {
                var updateButton = GH_Capsule.CreateTextCapsule(_updateButtonBounds, _updateButtonBounds, _isUpdateButtonPressed ? GH_Palette.Grey : GH_Palette.Black, "Update", 5, 0);
                updateButton.Render(graphics, Selected, Owner.Locked, false);
                updateButton.Dispose();
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (_updateButtonBounds.Contains(e.CanvasLocation))
                {
                    _isUpdateButtonPressed = true;
                    sender.Refresh();
                    // Capture routes later mouse events to these attributes, so the matching
                    // release arrives here.
                    return GH_ObjectResponse.Capture;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (_updateButtonBounds.Contains(e.CanvasLocation) && _isUpdateButtonPressed)
                {
                    if (Owner is MELREZA_UpdateProject_Component updateProjectComponent)
                    {
                        // The component's flag is set before ExpireSolution(true), so the flag is
                        // already set when the new solution is requested.
                        RhinoApp.InvokeOnUiThread(new Action(() =>
                        {
                            updateProjectComponent._updateButtonPressed = true;
                            updateProjectComponent.ExpireSolution(true);
                            _isUpdateButtonPressed = false;
                            sender.Refresh();
                        }));
                    }
                    return GH_ObjectResponse.Release;
                }
            }

            return base.RespondToMouseUp(sender, e);
        }
    }
}
