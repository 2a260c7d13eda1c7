/*
 * Draws a Run button below the component body and turns a left click on it into a run request for
 * the owning SimulateAsyncComponent. A press inside the button captures the mouse; releasing
 * inside it sets buttonPressed and expires the owner, so the owner's next solve starts the
 * analyses. Both mouse handlers fall back to the base behaviour while the owner's Status is
 * EXECUTING.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using AlnoVel.Core.Settings;
using Rhino;

namespace AlnoVel.Grasshopper.SimulationComponents
{
    public class SimulateAsyncComponentAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// True between a press inside the button and its release; it greys the button.
        /// </summary>
        private bool _isPressed;
        private RectangleF _buttonBounds = RectangleF.Empty;

        public SimulateAsyncComponentAttributes(GH_Component owner) : base(owner)
        {
        }

        /// <summary>
        /// Example: a body 60 high grows to 90. The strip is its bottom 30, and after a 5 inset on
        /// each side the button is 20 high and starts 65 below the top.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            Rectangle componentBounds = GH_Convert.ToRectangle(Bounds);
            componentBounds.Height += 30;

            Rectangle buttonBounds = componentBounds;
            buttonBounds.Y = buttonBounds.Bottom - 30;
            buttonBounds.Height = 30;
            buttonBounds.Inflate(-5, -5);

            this.Bounds = componentBounds;

            _buttonBounds = buttonBounds;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // Drawn on the Objects channel after the body, so the button stays on top.
            if (channel == GH_CanvasChannel.Objects)
            {
                // The capsule is built anew on each render and disposed right after drawing.
                GH_Capsule capsule = GH_Capsule.CreateTextCapsule(_buttonBounds, _buttonBounds, _isPressed ? GH_Palette.Grey : GH_Palette.Black, "Run", 5, 0);
                capsule.Render(graphics, Selected, Owner.Locked, false);
                capsule.Dispose();

            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            SimulateAsyncComponent asyncComponent = Owner as SimulateAsyncComponent;
            if (asyncComponent != null && asyncComponent.Status == ExecutionStatus.EXECUTING)
                return base.RespondToMouseDown(sender, e);
            if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation))
            {
                _isPressed = true;
                sender.Refresh();
                // Capturing routes the matching mouse-up to this object even if the pointer leaves
                // it.
                return GH_ObjectResponse.Capture;
            }
            else
                return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            SimulateAsyncComponent asyncComponent = Owner as SimulateAsyncComponent;
            if (asyncComponent != null && asyncComponent.Status == ExecutionStatus.EXECUTING)
                return base.RespondToMouseUp(sender, e);
            if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation) && _isPressed)
            {


                if (Owner is SimulateAsyncComponent runSimulationComponentAsync)
                {
                    // Setting the flag before ExpireSolution(true) makes the solve it triggers
                    // take the press branch.
                    RhinoApp.InvokeOnUiThread(new Action(() =>
                    {
                        runSimulationComponentAsync.buttonPressed = true;
                        runSimulationComponentAsync.ExpireSolution(true);
                        _isPressed = false;
                        sender.Refresh();
                    }));
                }
                return GH_ObjectResponse.Release;
            }
            else
                return base.RespondToMouseUp(sender, e);
        }
    }
}
