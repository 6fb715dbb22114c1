using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Reads the region data that goes with a sprite sheet or an animation page: the JSON that
    /// TexturePacker writes, "&lt;texture name&gt;.json" beside the texture's .xnb. "frames" is
    /// either an object of named frames (hash form) or an array of frames with a "filename" (array
    /// form); each frame has "frame" {x, y, w, h}, the trimmed rectangle in the texture, and, when
    /// "trimmed" is true, "spriteSourceSize" {x, y} (where the trimmed part sat in the untrimmed
    /// image) and "sourceSize" {w, h}. Rotated frames are not supported. Names are used without
    /// their file extension. Frames keep the file's order.
    /// </summary>
    internal static class SpriteSheetData
    {
        internal struct Region
        {
            public string Name;

            /// <summary>
            /// The pixels the texture holds, in texture coordinates.
            /// </summary>
            public Rectangle SourceRectangle;

            /// <summary>
            /// The whole image before trimming, in texture coordinates; equal to SourceRectangle
            /// when nothing was trimmed.
            /// </summary>
            public Rectangle UntrimmedRectangle;
        }

        internal const string Extension = ".json";

        internal static List<Region> Read(AssetManager assetManager, string textureName)
        {
            using (var stream = assetManager.OpenContentStream(textureName + Extension))
            {
                return Read(stream, textureName);
            }
        }

        internal static List<Region> Read(Stream stream, string textureName)
        {
            using (var document = JsonDocument.Parse(stream))
            {
                JsonElement frames;
                if (!document.RootElement.TryGetProperty("frames", out frames))
                    throw new InvalidDataException(string.Format("The sprite data of '{0}' has no frames.", textureName));

                var regions = new List<Region>();
                if (frames.ValueKind == JsonValueKind.Object)
                {
                    foreach (var property in frames.EnumerateObject())
                        regions.Add(ReadRegion(property.Name, property.Value, textureName));
                }
                else if (frames.ValueKind == JsonValueKind.Array)
                {
                    foreach (var element in frames.EnumerateArray())
                        regions.Add(ReadRegion(element.GetProperty("filename").GetString(), element, textureName));
                }
                else
                {
                    throw new InvalidDataException(string.Format("The frames of '{0}' are neither an object nor an array.", textureName));
                }
                return regions;
            }
        }

        static Region ReadRegion(string name, JsonElement element, string textureName)
        {
            JsonElement value;
            if (element.TryGetProperty("rotated", out value) && value.ValueKind == JsonValueKind.True)
                throw new NotSupportedException(string.Format("Frame '{0}' of '{1}' is rotated.", name, textureName));

            var frame = element.GetProperty("frame");
            var source = new Rectangle(frame.GetProperty("x").GetInt32(), frame.GetProperty("y").GetInt32(),
                                       frame.GetProperty("w").GetInt32(), frame.GetProperty("h").GetInt32());

            var untrimmed = source;
            if (element.TryGetProperty("trimmed", out value) && value.ValueKind == JsonValueKind.True)
            {
                var spriteSourceSize = element.GetProperty("spriteSourceSize");
                var sourceSize = element.GetProperty("sourceSize");
                untrimmed = new Rectangle(source.X - spriteSourceSize.GetProperty("x").GetInt32(),
                                          source.Y - spriteSourceSize.GetProperty("y").GetInt32(),
                                          sourceSize.GetProperty("w").GetInt32(),
                                          sourceSize.GetProperty("h").GetInt32());
            }

            return new Region
            {
                Name = Path.ChangeExtension(name, null),
                SourceRectangle = source,
                UntrimmedRectangle = untrimmed,
            };
        }
    }
}
