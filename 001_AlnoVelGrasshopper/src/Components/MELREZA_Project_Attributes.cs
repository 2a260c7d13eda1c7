/*
 * Draws two extra capsule buttons, Load and Create, below the project component and turns clicks
 * on them into flags the component reads on its next solve. Layout enlarges the component and
 * computes both button rectangles, and Render paints them. The mouse-down/mouse-up pair tracks a
 * press: down captures the mouse and marks the button pressed, and up inside the same button sets
 * the owner's matching flag and expires its solution. Layout and Render skip the buttons while the
 * owner has auto refresh on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_Project_Attributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Pressed state drives the capsule colour: white while held, grey or warning otherwise.
        /// </summary>
        private bool _isLoadButtonPressed;
        private bool _isCreateButtonPressed;
        private RectangleF _loadButtonBounds;
        private RectangleF _createButtonBounds;
        string ButtonText {
            get {
                return "Load";
            }
        }

        public MELREZA_Project_Attributes(GH_Component owner) : base(owner) { }
        protected override void Layout()
        {
            base.Layout();
            // Create the extra button
            var _component = Owner as MELREZA_Project_Component;
            if(_component != null && !_component._autoRefresh) {
                Rectangle bounds = GH_Convert.ToRectangle(Bounds);
                // Adds 55 units below the standard layout for two 30-unit slots that overlap by 5
                // before the inset. For example, with base Y 0 and height 100, the bottom becomes
                // 155. The load slot 100–130 becomes 105–125 after Inflate(-5,-5), and the create
                // slot 125–155 becomes 130–150.
                bounds.Height += 55;
                Bounds = bounds;

                Rectangle buttonBounds = bounds;
                buttonBounds.Y = buttonBounds.Bottom - 55;
                buttonBounds.Height = 30;
                buttonBounds.Inflate(-5, -5);
                _loadButtonBounds = buttonBounds;

                Rectangle createBounds = bounds;
                createBounds.Y = createBounds.Bottom - 30;
                createBounds.Height = 30;
                createBounds.Inflate(-5, -5);
                _createButtonBounds = createBounds;
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Draw the custom button.                    
            var _component = Owner as MELREZA_Project_Component;
            // Painting only on the Objects channel draws the buttons once per redraw rather than
            // on every canvas channel.
            if (_component != null && !_component._autoRefresh && channel == GH_CanvasChannel.Objects) {
                var button = GH_Capsule.CreateTextCapsule(_loadButtonBounds, _loadButtonBounds, _isLoadButtonPressed ? GH_Palette.White : GH_Palette.Grey, ButtonText, 5, 0);
                button.Render(graphics, Selected, Owner.Locked, false);
                // Each capsule is disposed right after drawing, and a new one is built on every
                // render.
                button.Dispose();

                var buttonC = GH_Capsule.CreateTextCapsule(_createButtonBounds, _createButtonBounds, _isCreateButtonPressed ? GH_Palette.White : GH_Palette.Warning, "Create", 5, 0);
                buttonC.Render(graphics, Selected, Owner.Locked, false);
                buttonC.Dispose();
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left) {
                if (_loadButtonBounds.Contains(e.CanvasLocation)) {
                    _isLoadButtonPressed = true;
                    sender.Refresh();
                    // Capture routes the matching mouse-up back to this object even if the cursor
                    // has moved.
                    return GH_ObjectResponse.Capture;
                }
                else if (_createButtonBounds.Contains(e.CanvasLocation)) {
                    _isCreateButtonPressed = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Capture;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (Owner is MELREZA_Project_Component _component) {
                    // Both the press flag and the release position are required, so releasing on a
                    // button after pressing elsewhere does nothing.
                    if (_loadButtonBounds.Contains(e.CanvasLocation) && _isLoadButtonPressed) {
                        _component._loadButtonPressed = true;
                        // Recomputes the component so its SolveInstance consumes and clears the
                        // flag just set.
                        _component.ExpireSolution(true);
                        _isLoadButtonPressed = false;
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }
                    else if (_createButtonBounds.Contains(e.CanvasLocation) && _isCreateButtonPressed) {
                        _component._createButtonPressed = true;
                        _component.ExpireSolution(true);
                        _isCreateButtonPressed = false;
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }
                }
            }
            return base.RespondToMouseUp(sender, e);
        }
    }
}
