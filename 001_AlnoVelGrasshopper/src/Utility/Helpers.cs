/*
 * Extension methods that place helper objects on the canvas and wire them to a component, plus
 * lookups and refills for value lists and two Project geometry helpers. Each Add* method creates
 * the object, adds it to the component's document through OnPingDocument, and only then sets its
 * pivot relative to the component, because the pivot is set on attributes that exist once the
 * object is in the document. The toggle, input-source and value-list helpers connect the new
 * object as a source of an input parameter. AddDataParameter and AddParamMesh only place a
 * parameter to the right of the component and connect nothing. The component must already belong
 * to a document.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using AlnoVel.Core;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace AlnoVel.Grasshopper.Utility
{
  public static class Helpers
  {
    /// <summary>
    /// Ignores both arguments and returns Plane.Unset.
    /// </summary>
    public static Plane GetPlane(this Project project, Point3d origin)
    {
      return Plane.Unset;
    }

    /// <summary>
    /// The rectangle lies on the active viewport's construction plane and measures project.Size.X
    /// by project.Size.Y from the plane's origin, so an active document and view are required.
    /// </summary>
    public static Rectangle3d GetBoundaryRectangle(this Project project)
    {
      return new Rectangle3d(
        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane(),
        project.Size.X,
        project.Size.Y);
    }

    /// <summary>
    /// When the source count differs, every source of that input is removed and the method returns
    /// false. When it matches, it returns true if any source's exact runtime type equals
    /// sourceType; subclasses do not match. A sourceCount of 0 on an input with no sources returns
    /// false.
    /// </summary>
    public static bool InputSourcesAreAValid(this IGH_Component component, int paramIndex, int sourceCount, Type sourceType)
    {
      if (component.Params.Input[paramIndex].SourceCount != sourceCount)
      {
        component.Params.Input[paramIndex].RemoveAllSources();
        return false;
      }
      else
      {
        foreach (IGH_Param source in component.Params.Input[paramIndex].Sources)
        {
          if (source.GetType() == sourceType)
          {
            return true;
          }
        }

        return false;
      }
    }

    #region Grasshopper Helpers
    /// <summary>
    /// The toggle sits xOffset to the left. With paramIndex 0, pivot (500,300) and the default
    /// offset, it lands at (400,279), because the factor is 21 × (0 − 1).
    /// </summary>
    public static GH_BooleanToggle AddBooleanToggle(this IGH_Component component, int paramIndex = 0, string name = "Boolen Toggle", string nickName = "Toggle", string description = "Toggle", float xOffset = 100)
    {
      var param = component.Params.Input[paramIndex];
      var doc = component.OnPingDocument();

      GH_BooleanToggle booleanToggle = new()
      {
        Name = name,
        NickName = nickName,
        Description = description,
      };

      // The object is added with update set to false and index ObjectCount + 1, before its pivot
      // and wiring are set.
      doc.AddObject(booleanToggle, false, doc.ObjectCount + 1);
      var pivot = component.Attributes.Pivot;
      booleanToggle.Attributes.Pivot = new PointF(
        pivot.X - xOffset,
        pivot.Y + 21 * (paramIndex-1));

      param.AddSource(booleanToggle);

      return booleanToggle;
    }

    public static IGH_ActiveObject AddInputSource(this IGH_Component component, Type componentType, int paramIndex = 0, string name = "Value List", string nickName = "Value List", string description = "Provides a list of preset values to choose from", float xOffset=100)
    {
      var param = component.Params.Input[paramIndex];
      var doc = component.OnPingDocument();

      // The type needs a public parameterless constructor and must be a component or a
      // parameter, or comp is null and the next line throws.
      IGH_ActiveObject comp = componentType.Assembly.CreateInstance(componentType.FullName) as IGH_ActiveObject;
      comp.Name = name;
      comp.NickName = nickName;
      comp.Description = description;
      comp.CreateAttributes();

      doc.AddObject(comp, false, doc.ObjectCount + 1);
      PointF pivot = component.Attributes.Pivot;
      // This object is placed above the component and moves further up as paramIndex grows, the
      // opposite direction from AddBooleanToggle. paramIndex 2 gives pivot.Y − 63.
      comp.Attributes.Pivot = new PointF(
        pivot.X - xOffset,
        pivot.Y - 21 * (1 + paramIndex));

      // A parameter is connected directly. Anything else is cast to a component, and its first
      // output is connected and returned instead of the created object.
      IGH_Param source = comp as IGH_Param;
      if(source != null) 
      {
        param.AddSource(source);
      } 
      else
      {
        source = ((IGH_Component)comp).Params.Output[0];
        param.AddSource(source);
      }
      return source;
    }

    public static GH_ValueList AddValueList(this IGH_Component component, int paramIndex = 0, string name = "Value List", string nickName = "Value List", string description = "Provides a list of preset values to choose from", float xOffset=100)
    {
      var param = component.Params.Input[paramIndex];
      var doc = component.OnPingDocument();

      GH_ValueList valueList = new ()
      {
        Name = name,
        NickName = nickName,
        Description = description,
      };

      doc.AddObject(valueList, false, doc.ObjectCount + 1);
      // The pivot is measured from the target input's grip. When the component pivot equals its
      // bounds corner, X becomes grip.X − scaled list width − xOffset and Y becomes grip.Y −
      // scaled list height − 12.
      valueList.Attributes.Pivot = new PointF(
        component.Attributes.Pivot.X-component.Attributes.Bounds.Left+component.Params.Input[paramIndex].Attributes.InputGrip.X-valueList.Attributes.Bounds.Width*GH_GraphicsUtil.UiScale-xOffset,
        component.Attributes.Pivot.Y- component.Attributes.Bounds.Top+ component.Params.Input[paramIndex].Attributes.InputGrip.Y - valueList.Attributes.Bounds.Height * GH_GraphicsUtil.UiScale - 12);

      param.AddSource(valueList);

      return valueList;
    }

    public static Param_GenericObject AddDataParameter(this IGH_Component component, int paramIndex=0, string name = "Data", string nickName = "Data", string description= "Generic Data Parameter", float xOffset = 100)
    {
      var doc = component.OnPingDocument();

      var param = new Param_GenericObject()
      {
        Name = name,
        NickName = nickName,
        Description = description,
      };

      doc.AddObject(param, false, doc.ObjectCount + 1);
      var pivot = component.Attributes.Pivot;
      // The parameter sits xOffset to the right of the component's width and 21 units lower for
      // each step of paramIndex + 1.
      param.Attributes.Pivot = new PointF(
        component.Attributes.Bounds.Width + pivot.X + xOffset,
        pivot.Y + 21 * (1 + paramIndex));

      return param;
    }

    public static Param_Mesh AddParamMesh(this GH_Component component, int paramIndex = 0, string name = "Mesh", string nickName = "Mesh", string description = "Meshes", float xOffset = 100)
    {
      var doc = component.OnPingDocument();

      var param = new Param_Mesh()
      {
        Name = name,
        NickName = nickName,
        Description = description,
      };

      doc.AddObject(param, false, doc.ObjectCount + 1);
      var pivot = component.Attributes.Pivot;
      // This uses the same placement as AddDataParameter but with 41-unit vertical steps.
      param.Attributes.Pivot = new PointF(
        component.Attributes.Bounds.Width + pivot.X + xOffset,
        pivot.Y + 41 * (1 + paramIndex));

      return param;
    }

    /// <summary>
    /// Returns the first item whose Name equals key, using case-sensitive ordinal comparison, and
    /// returns −1 with false when none does.
    /// </summary>
    public static bool TryGetKeyIndex(this GH_ValueList valueList, string key, out int index)
    {
      index = -1;
      for (int i = 0; i < valueList.ListItems.Count; i++)
      {
        if (valueList.ListItems[i].Name == key)
        {
          index = i;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Compares each item's Value.ToString() with value and returns the first match.
    /// </summary>
    public static bool TryGetValueIndex(this GH_ValueList valueList, string value, out int index)
    {
      index = -1;
      for (int i = 0; i < valueList.ListItems.Count; i++)
      {
        if (valueList.ListItems[i].Value.ToString() == value)
        {
          index = i;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Replaces every item, using each string as both the name and the expression. An empty
    /// sequence leaves the list empty.
    /// </summary>
    public static GH_ValueList UpdateValueList(this GH_ValueList valueList, IEnumerable<string> items)
    {
      valueList.ListItems.Clear();
      foreach (var item in items)
      {
        valueList.ListItems.Add(new GH_ValueListItem(item, item));
      }

      return valueList;
    }

    /// <summary>
    /// Empty or mismatched inputs throw before Clear, so a failed call leaves the list unchanged.
    /// </summary>
    public static GH_ValueList UpdateValueList(this GH_ValueList valueList, IEnumerable<string> keys, IEnumerable<string> values)
    {
      var keysArray = keys.ToArray();
      var valuesArray = values.ToArray();

      if (keysArray.Length == 0 || keysArray.Length != valuesArray.Length)
      {
        throw new System.ArgumentException("Invalid Keys / Values)");
      }

      valueList.ListItems.Clear();
      for (int i = 0; i < keysArray.Length; i++)
      {
        // Each value is wrapped in double quotes to form its expression. For example, key "A" with
        // value abc stores the expression "abc" including the quotes.
        valueList.ListItems.Add(new GH_ValueListItem(keysArray[i], '"' + valuesArray[i] + '"'));
      }

      return valueList;
    }
    #endregion
  }
}
