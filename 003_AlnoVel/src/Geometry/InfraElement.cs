using dotbim;
using AlnoVel.Geometry;
using AlnoVel.Geometry.Extensions;
using AlnoVel.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace AlnoVel.Geometry
{
  /// <summary>
  /// A dotbim-style element that can hold one or muiltple InfraMeshes.
  /// </summary>
  public class InfraElement : IHasUserProperties, ISizeable
  {
    private UniqueId _uuid;
    private Transform _transform;
    private List<InfraMesh> _meshes;

    /// <summary>
    /// The UUID of this element.
    /// </summary>
    public UniqueId UUID => _uuid;
    /// <summary>
    /// The <see cref="Transform"/> of this element that positions its meshes.
    /// </summary>
    /// <remarks>
    /// Internally, the element changes the vertices of its meshes when you call for them, 
    /// meaning that you never have to allocate the calculated DTO meshes.
    /// </remarks>
    public Transform Transform => _transform;

    public ColorRGBA BaseColor { get; set; } 

    /// <summary>
    /// The list of <see cref="InfraMesh"/> comprising this element.
    /// </summary>
    public IReadOnlyCollection<InfraMesh> Meshes => _meshes.AsReadOnly();

    /// <summary>
    /// Returns the overall size of this element and its meshes.
    /// </summary>
    /// <returns></returns>
    public Speckle.DoubleNumerics.Vector3 GetSize() => GetBoundingBox().Size;

    /// <summary>
    /// Set the size of this element and its meshes.
    /// </summary>
    /// <param name="size"></param>
    public void SetSize(Speckle.DoubleNumerics.Vector3 size)
    {
      // If the element has no meshes this is Bounds.Empty, and the scale factor comes from those
      // empty bounds.
      var currentBounds = GetBoundingBox();

      // Scale around the bounds center, keeping the bottom of the bounds in place
      var targetBounds = Bounds.Create(currentBounds.Center, size);
      var scales = currentBounds.CalculateScaleFactor(targetBounds);

      var centerForScaling = currentBounds.Center;
      // The pivot is moved to the bottom of the bounds, so the element grows and shrinks upward
      // and its base height stays fixed.
      centerForScaling.Z = currentBounds.Min.Z;

      foreach (var mesh in _meshes)
        mesh.SetVertices(
          GeometryHelper.ScalePointsAroundPosition(mesh.Vertices.ToList(), centerForScaling, scales)
        );
    }

    /// <summary>
    /// This reads the element's own UserProperties. Elements imported through FromDotbimElement
    /// carry the key, while newly created ones do not.
    /// </summary>
    public bool TryGetDotbimMeshId(out int meshId)
    {
      meshId = -1;

      if (this.TryGetUserProperty(PropertyNames.DotbimMeshId, out int mesh))
      {
        meshId = mesh;
        return true;
      }
      return false;
    }

    public IDictionary<string, object> UserProperties { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    public InfraElement()
    {
      SetUUID(UniqueId.Create());
      _transform = new Transform();
      BaseColor = Colors.AlnoVel.ToRGBA();
      _meshes = new List<InfraMesh>();
    }

    /// <summary>
    /// A new UUID is always generated, so a copy never shares an identity with its source. With a
    /// shallow copy, both elements hold the same mesh instances, and resizing one also resizes the
    /// other.
    /// </summary>
    public InfraElement(InfraElement other, bool DeepClone = true)
    {
      SetUUID(UniqueId.Create());
      _transform = new Transform(other.Transform);
      BaseColor = other.BaseColor;
      if (DeepClone)
      {
        _meshes = new List<InfraMesh>();
        foreach (var mesh in other.Meshes)
        {
          _meshes.Add(mesh.DeepClone());
        }
      }
      else
      {
        _meshes = new List<InfraMesh>(other.Meshes);
      }

    }

    /// <summary>
    /// Sets a new UUID. This should only be used when the element has been been generated elsewhere and we want to bring it into the platform 
    /// with a consistent UUID. 
    /// This method does not verify the uniqueness of the UUID in any way.
    /// </summary>
    /// <param name="uuid">The new UUID to assign</param>
    public void SetUUID(UniqueId uuid)
    {
      _uuid = uuid;
    }

    /// <summary>
    /// Adds or replaces this instance's mesh with the specified mesh.
    /// </summary>
    public void AddMesh(InfraMesh mesh)
    {
      // IndexOf uses InfraMesh equality, so a mesh equal to one already held replaces it in place
      // and is not added a second time.
      var idx = _meshes.IndexOf(mesh);
      if (idx >= 0)
        _meshes[idx] = mesh;
      else
      _meshes.Add(mesh);
    }
    /// <summary>
    /// Removes a mesh from this InfraElement.
    /// </summary>
    /// <param name="mesh"></param>
    /// <returns></returns>
    public bool RemoveMesh(InfraMesh mesh) => _meshes.Remove(mesh);

    /// <summary>
    /// Set the meshes of this element by clearing all the current ones.
    /// </summary>
    /// <param name="newMeshes"></param>
    public void SetMeshes(IEnumerable<InfraMesh> newMeshes)
    {
      ClearMeshes();
      _meshes.AddRange(newMeshes);
    }

    /// <summary>
    /// Removes all meshes of this element.
    /// </summary>
    public void ClearMeshes()
    {
      _meshes.Clear();
    }

    /// <summary>
    /// Returns the meshes of this element merged and optionally baked into world space.
    /// </summary>
    public InfraMesh GetMergedMesh(bool bakeToWorldSpace = false)
    {
      // With no meshes, an empty mesh is returned instead of calling the merge.
      if (_meshes.Count == 0) return new InfraMesh();

      var em = InfraMesh.MergeMeshes(_meshes);

      if (bakeToWorldSpace)
        em.Transform(Transform.WorldMatrix);

      return em;
    }


    /// <summary>
    /// Returns the total bounds that encompass all the meshes in this element.
    /// </summary>
    /// <returns></returns>
    public Bounds GetBoundingBox()
    {
      if (_meshes == null || _meshes.Count == 0)
        return Bounds.Empty;

      // This is only reached with at least one mesh, because Aggregate without a seed throws on an
      // empty sequence.
      return _meshes
        .Select(m => m.GetBoundingBox())
        .Aggregate((bounds, next) =>
        {
          bounds.Encapsulate(next);
          return bounds;
        });
    }
    #region DTOs

    public static List<InfraElement> FromDotbimFile(File dotbimFile)
    {
      if(dotbimFile == null) throw new ArgumentNullException(nameof(dotbimFile));

      var rList = new List<InfraElement>();

      // Pre-convert DTO meshes
      var infraMeshLookup = dotbimFile.Meshes.ToDictionary(
          dm => dm.MeshId,
          dm => new InfraMesh(dm) { UserProperties = { [PropertyNames.DotbimMeshId] = dm.MeshId } }
      );
      foreach (var dotElement in dotbimFile.Elements)
      {
        var element = FromDotbimElement(dotElement);
        element.UserProperties[PropertyNames.DotbimFileInfo] = dotbimFile.Info;
        element.UserProperties[PropertyNames.DotbimFileSchemaVersion] = dotbimFile.SchemaVersion;

        // FromDotbimElement is called without a mesh, so the element normally starts empty and
        // gets the mesh that matches its MeshId from the lookup. Elements that share a MeshId
        // receive the same InfraMesh instance.
        if (element.Meshes.Count == 0 ||
          element.Meshes.FirstOrDefault(m => m.TryGetDotbimMeshId(out var meshId) && meshId == dotElement.MeshId) == null)
        {
          // An element whose MeshId has no mesh in the file causes a KeyNotFoundException here.
          element.AddMesh(infraMeshLookup[dotElement.MeshId]);
        }

        rList.Add(element);
      }

      return rList;
    }

    public static InfraElement FromDotbimElement(Element dotbimElement, Mesh dotbimMesh = null)
    {
      if (dotbimElement == null) throw new ArgumentNullException(nameof(dotbimElement));

      // An invalid GUID does not fail the import. The element gets a new UUID instead, so it loses
      // its link to the source element.
      if (!UniqueId.TryParseUniqueId(dotbimElement.Guid, out var uuid))
      {
        Console.Error.WriteLine("FromDotbimFile: error parsing element guid, creating and assigning a new one.");
        uuid = UniqueId.Create();
      }

      var element = new InfraElement();
      element.SetUUID(uuid);
      element.UserProperties[PropertyNames.DotbimMeshId] = dotbimElement.MeshId;
      element.UserProperties[PropertyNames.DotbimElementType] = dotbimElement.Type;
      element.UserProperties[PropertyNames.DotbimElementInfo] = dotbimElement.Info;
      element.Transform.LocalPosition = dotbimElement.Vector.ToVector3();     
      element.Transform.LocalRotation = dotbimElement.Rotation.ToQuaternion();
      // Scale is reset to One because the dotbim element supplies only a position and a rotation.
      element.Transform.LocalScale = Speckle.DoubleNumerics.Vector3.One;
      element.BaseColor = ColorRGBA.FromDotbimColor(dotbimElement.Color);

      if (dotbimMesh is not null)
        element.AddMesh(new InfraMesh(dotbimMesh));

      return element;
    }

    /// <summary>
    /// Creates a dotbim file from a list of <see cref="InfraElement"/>s. 
    /// </summary>
    /// <param name="elements">The list of elements to add</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static File ConstructDotbimFile(IList<InfraElement> elements)
    {
      if (elements == null || elements.Count == 0)
        throw new ArgumentNullException(nameof(elements));

      // The first element becomes the file itself, with its meshes, schema version and info. Every
      // following element adds only its element and at most one merged mesh.
      var fileDto = elements[0].ToDotbimFile();
      // New mesh ids count on from the highest id in use, so they never meet an imported one.
      var newMeshIndex = fileDto.Meshes.Select(dm => dm.MeshId)
        .Concat(elements.Select(e => e.TryGetDotbimMeshId(out var meshId) ? meshId : 0)).Max();

      foreach (var element in elements.Skip(1))
      {
        var dotElement = element.ToDotbimElement();
        fileDto.Elements.Add(dotElement);

        // Take the next new mesh id, unless the element was added from a dotbim file and carries its own.
        var curMeshIndex = element.TryGetDotbimMeshId(out var elementMeshId) ? elementMeshId : ++newMeshIndex;

        // Ensure we don't add the same mesh twice.
        if (fileDto.Meshes.FirstOrDefault(dm => dm.MeshId == curMeshIndex) == null)
        {
          var mesh = element.GetMergedMesh(false).ToDotbimMesh();
          mesh.MeshId = curMeshIndex;
          fileDto.Meshes.Add(mesh);
        }
        dotElement.MeshId = curMeshIndex;
      }

      return fileDto;
    }

    public Element ToDotbimElement()
    {
      Element element = new Element();

      // World position and rotation are written, so after a round trip the parent transforms are
      // flattened into each element.
      element.Vector = this.Transform.WorldPosition.ToDotbimVector();
      element.Rotation = this.Transform.WorldRotation.ToDotbimRotation();
      element.Color = BaseColor.ToDotbimColor();
      element.Guid = UUID.ToString();

      // The stored MeshId is unboxed as int. A value of any other type throws
      // InvalidCastException.
      if (UserProperties.TryGetValue(PropertyNames.DotbimMeshId, out var meshId))
        element.MeshId = (int)meshId;
      else
        element.Type = "Undefined";

      // The type is always assigned here, which overwrites the value set in the MeshId branch
      // above.
      if (UserProperties.TryGetValue(PropertyNames.DotbimElementType, out var type))
        element.Type = type as string;
      else
        element.Type = "";

      if (UserProperties.TryGetValue(PropertyNames.DotbimElementInfo, out var info))
        element.Info = info as Dictionary<string, string>;
      else
        element.Info = new Dictionary<string, string>();
      
      return element;
    }

    public File ToDotbimFile()
    {
      var dotFile = new File();

      // A file without a stored schema version is given "1.0.0".
      if(UserProperties.TryGetValue(PropertyNames.DotbimFileSchemaVersion, out var version))
        dotFile.SchemaVersion = (string)version;
      else
        dotFile.SchemaVersion = "1.0.0";

      dotFile.Meshes = new List<Mesh>();
      dotFile.Elements = new List<Element>();

      Meshes.ToList().ForEach(infraMesh => dotFile.Meshes.Add(infraMesh.ToDotbimMesh()));

      dotFile.Elements.Add(ToDotbimElement());

      if (UserProperties.TryGetValue(PropertyNames.DotbimFileInfo, out var info))
        dotFile.Info = info as Dictionary<string, string>;
      else
        dotFile.Info = new Dictionary<string, string>();

      return dotFile;
    }
    #endregion
  }
}
