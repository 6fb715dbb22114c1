using System.IO;
using System.Text;

namespace ContentGenerator
{
    /// <summary>
    /// The plainest effect that draws the font atlas: one technique, one pass, and a GLSL pixel
    /// shader that multiplies the texture by the vertex colour, written as a MonoGame effect
    /// (MGFX version 10, OpenGL profile) by hand, as no effect compiler runs here. The pass has
    /// no vertex shader of its own, so SpriteBatch's stays in use; the only parameter is the
    /// texture. PxRange, TextureSize and Thickness are not declared: the engine looks them up
    /// and skips those it does not find.
    /// </summary>
    internal static class Mgfx
    {
        const string PixelShader =
            "#ifdef GL_ES\n" +
            "precision mediump float;\n" +
            "precision mediump int;\n" +
            "#endif\n" +
            "\n" +
            "uniform sampler2D ps_s0;\n" +
            "varying vec4 vFrontColor;\n" +
            "varying vec4 vTexCoord0;\n" +
            "\n" +
            "void main()\n" +
            "{\n" +
            "\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n" +
            "}\n";

        public static byte[] TexturePassThrough(int effectKey)
        {
            using (var stream = new MemoryStream())
            {
                using (var w = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
                {
                    w.Write(Encoding.ASCII.GetBytes("MGFX"));
                    w.Write((byte)10);          // version
                    w.Write((byte)0);           // profile: OpenGL
                    w.Write(effectKey);

                    w.Write(0);                 // constant buffers

                    w.Write(1);                 // shaders
                    w.Write(false);             // pixel shader
                    byte[] source = Encoding.ASCII.GetBytes(PixelShader);
                    w.Write(source.Length);
                    w.Write(source);
                    w.Write((byte)1);           // samplers
                    w.Write((byte)0);           // SamplerType.Sampler2D
                    w.Write((byte)0);           // texture slot
                    w.Write((byte)0);           // sampler slot
                    w.Write(false);             // no sampler state
                    w.Write("ps_s0");
                    w.Write((byte)0);           // parameter 0
                    w.Write((byte)0);           // constant buffers used
                    w.Write((byte)0);           // attributes

                    w.Write(1);                 // parameters
                    w.Write((byte)3);           // EffectParameterClass.Object
                    w.Write((byte)7);           // EffectParameterType.Texture2D
                    w.Write("Texture");
                    w.Write("");                // semantic
                    w.Write(0);                 // annotations
                    w.Write((byte)0);           // rows
                    w.Write((byte)0);           // columns
                    w.Write(0);                 // elements
                    w.Write(0);                 // struct members

                    w.Write(1);                 // techniques
                    w.Write("Msdf");
                    w.Write(0);                 // annotations
                    w.Write(1);                 // passes
                    w.Write("P0");
                    w.Write(0);                 // annotations
                    w.Write(-1);                // vertex shader: SpriteBatch's
                    w.Write(0);                 // pixel shader 0
                    w.Write(false);             // no blend state
                    w.Write(false);             // no depth-stencil state
                    w.Write(false);             // no rasterizer state

                    w.Write(Encoding.ASCII.GetBytes("MGFX"));
                }
                return stream.ToArray();
            }
        }
    }
}
