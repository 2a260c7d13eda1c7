/*
 * Adds a clickable "Run" button to the run-simulation component by growing its box by 30 units and
 * drawing a capsule in the added strip. A left press inside the button marks it pressed and
 * repaints. A left release inside it, after such a press, sets the owner's _buttonPressed flag and
 * expires its solution on the UI thread, so the next solve runs the analysis whatever the Run
 * input holds. _buttonBounds stays empty until Layout has run, so the button draws and responds
 * only after layout.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System.Drawing;
using System.Windows.Forms;
using Rhino.Runtime.InteropWrappers;
using System.Linq;
using System;
using Rhino.Render;
using Rhino;
using Grasshopper.Kernel.Special;
using AlnoVel.Grasshopper.SimulationComponents;
namespace AlnoVel.Grasshopper
{
  public class MELREZA_RunSimulations_Attributes : GH_ComponentAttributes
  {
    public MELREZA_RunSimulations_Attributes(GH_Component owner) : base(owner)
    {
    }
    bool _isPressed;
    RectangleF _buttonBounds = RectangleF.Empty;

    /// <summary>
    /// With base bounds (0,0,100,60) the box becomes (0,0,100,90); the button strip is y 60–90 and,
    /// after Inflate(-5,-5), ends up as (5,65,90,20).
    /// </summary>
    protected override void Layout()
    {
      base.Layout();
      Rectangle bounds = GH_Convert.ToRectangle(Bounds);
      bounds.Height += 30;

      Rectangle buttonBounds = bounds;
      buttonBounds.Y = buttonBounds.Bottom - 30;
      buttonBounds.Height = 30;
      buttonBounds.Inflate(-5, -5);

      Bounds = bounds;
      _buttonBounds = buttonBounds;
    }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      base.Render(canvas, graphics, channel);
      // The button is drawn only on the Objects channel, so it is not repeated on every render
      // pass.
      if (channel == GH_CanvasChannel.Objects)
      {
        using var capsule = GH_Capsule.CreateTextCapsule(
          _buttonBounds,
          _buttonBounds,
          _isPressed ? GH_Palette.Black : GH_Palette.White,
          "Run",
          5,
          0
        );
        capsule.Render(graphics, Selected, Owner.Locked, false);
      }
    }

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation))
      {
        // The pressed state switches the capsule to the black palette until the release is
        // handled.
        _isPressed = true;
        sender.Refresh();
        return GH_ObjectResponse.Handled;
      }
      return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation))
      {
        // A release counts only when the press also started on the button.
        if (_isPressed)
        {
          if(Owner is MELREZA_RunSimulations_Component component)
          {
            // The flag, the expiry and the reset of the pressed state all happen together in one
            // UI-thread callback.
            RhinoApp.InvokeOnUiThread(new Action(() =>
            {
              component._buttonPressed = true;
              component.ExpireSolution(true);
              _isPressed = false;
              sender.Refresh();
            }), null);
          }
          // Returning Release ends the mouse interaction for this button.
          return GH_ObjectResponse.Release;
        }
      }
      return base.RespondToMouseUp(sender, e);
    }
  }
}
