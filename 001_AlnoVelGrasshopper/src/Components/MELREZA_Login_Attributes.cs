/*
 * Adds a clickable button to the owning component's box: the box is extended 30 units downward and
 * a button is drawn in that strip. The button reads "Refresh" when the client holds tokens and
 * "Login" otherwise. A left press inside the button marks it pressed. A left release inside, while
 * pressed, sets the owning MELREZA_Login_Component's _buttonPressed flag and expires its solution,
 * so the component sees the click during the solve that follows. Layout must run before hit tests
 * or rendering can use _buttonBounds.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using System.Drawing;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_Login_Attributes : GH_ComponentAttributes
    {
        /// <summary>
        /// True between a left press on the button and the matching release, and it switches the
        /// button to the grey palette.
        /// </summary>
        private bool _isPressed = false;
        /// <summary>
        /// Set only in Layout, so it stays an empty rectangle until the first layout pass and no
        /// click can hit it before then.
        /// </summary>
        private RectangleF _buttonBounds;

        public MELREZA_Login_Attributes(GH_Component owner) : base(owner)
        {
        }
        private string ButtonText
        {
            get
            {
                // Evaluated on every render, so the label follows the client's token state without
                // any extra refresh logic.
                return Client.Instance.HasTokens() ? "Refresh" : "Login";
            }
        }

        protected override void Layout()
        {
            base.Layout();
            // Example: a base box 60 tall becomes 90, and the button strip is the bottom 30 units,
            // inset 5 on each side, which gives a 20-unit-high button.
            var rec0 = GH_Convert.ToRectangle(Bounds);
            rec0.Height += 30;

            var rec1 = rec0;
            rec1.Y = rec1.Bottom - 30;
            rec1.Height = 30;
            rec1.Inflate(-5, -5);

            Bounds = rec0;
            _buttonBounds = rec1;
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                var capsule = GH_Capsule.CreateTextCapsule(
                    _buttonBounds,
                    _buttonBounds,
                    _isPressed ? GH_Palette.Grey : GH_Palette.Black,
                    ButtonText,
                    5,
                    0);

                capsule.Render(graphics, Selected, Owner.Locked, false);
                // The capsule is created on every paint, so it is disposed right after drawing.
                capsule.Dispose();
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (_buttonBounds.Contains(e.CanvasLocation))
                {
                    _isPressed = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
            }

            return base.RespondToMouseDown(sender, e);
        }
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Requiring _isPressed ignores a release whose press did not start on the button.
                if (_buttonBounds.Contains(e.CanvasLocation) && _isPressed)
                {
                    if (Owner is MELREZA_Login_Component component)
                    {
                        // The flag is set before ExpireSolution(true) so the triggered solve can
                        // read it.
                        component._buttonPressed = true;
                        component.ExpireSolution(true);
                        _isPressed = false;
                        sender.Refresh();
                    }

                    return GH_ObjectResponse.Release;
                }
            }

            return base.RespondToMouseUp(sender, e);
        }
    }
}
