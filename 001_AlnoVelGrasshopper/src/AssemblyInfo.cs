using System;
using Grasshopper.Kernel;

namespace AlnoVel.Grasshopper
{
  public class AssemblyInfo : GH_AssemblyInfo
  {
    public override string Name => "AlnoVel.Grasshopper";
    //Return a 24x24 pixel bitmap to represent this GHA library.
    public override System.Drawing.Bitmap? Icon => null;
        //Return a short string describing the purpose of this GHA library.
    public override string Description => "AlnoVel Grasshopper Plugin";
    public override Guid Id => new Guid("1a08ac29-3fe1-484e-ab89-3f2b6a6ff805");
    //Return a string identifying you or your company.
    public override string AuthorName => "Jordan Miller";
    //Return a string representing your preferred contact details.
    public override string AuthorContact => "support@plugin.example";
  }
}
