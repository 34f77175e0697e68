using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hypno_Dortatec_Test_01
{
    /// <summary>
    /// Draws coloured lines or triangles given in screen pixels (origin top left, y down) over
    /// what is already drawn. Vertices added between Begin and End are drawn by End.
    /// </summary>
    public class PrimitiveBatch
    {
        private GraphicsDevice device;
        private BasicEffect effect;
        private List<VertexPositionColor> vertices = new List<VertexPositionColor>();
        private PrimitiveType primitiveType;

        public PrimitiveBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
            effect = new BasicEffect(graphicsDevice);
            effect.VertexColorEnabled = true;
        }

        public void Begin(PrimitiveType type)
        {
            primitiveType = type;
            vertices.Clear();
        }

        public void AddVertex(Vector2 vertex, Color color)
        {
            vertices.Add(new VertexPositionColor(new Vector3(vertex, 0), color));
        }

        /// <summary>
        /// Draws the vertices added since Begin as primitives of the type given to Begin.
        /// </summary>
        public void End()
        {
            int primitiveCount;
            switch (primitiveType)
            {
                case PrimitiveType.LineList:
                    primitiveCount = vertices.Count / 2;
                    break;
                case PrimitiveType.TriangleList:
                    primitiveCount = vertices.Count / 3;
                    break;
                case PrimitiveType.LineStrip:
                    primitiveCount = vertices.Count - 1;
                    break;
                default:
                    primitiveCount = vertices.Count - 2;
                    break;
            }
            Viewport viewport = device.Viewport;
            effect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(primitiveType, vertices.ToArray(), 0, primitiveCount);
        }
    }
}
