/*
 * Finds the matrix node for a layer by walking the node tree from the given root.
 */
using System;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  public static class MatrixResolver
  {
    public static IMatrixNode Get(IDeviceModel model, Layer layer)
    {
      Contract.ArgumentNotNull(model, "model");
      return Get(model.Root, layer);
    }

    public static IMatrixNode Get(INode root, Layer layer)
    {
      Contract.ArgumentNotNull(root, "root");
      var visitor = GenericEntityVisitor<TraverseContext, IMatrixNode>
        .Create()
        .WithMatrixNodeVisitor((node, context) =>
        {
          // Layers are matched by index, not by reference. On a match the traversal is told to
          // stop and the node is returned, while every other matrix node yields null.
          if (node.Matrix.Properties.Layer.Index == layer.Index)
          {
            context.Continue = false;
            return node;
          }
          return null;
        })
        .Create();
      return Traverse.Do<TraverseContext, IMatrixNode>(root, visitor, default(TraverseType), TraverseContext.Create(int.MaxValue));
    }
  }
}
