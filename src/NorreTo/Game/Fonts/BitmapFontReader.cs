using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using System.Collections.Generic;

namespace NorreTo.Game.Fonts
{
    /// <summary>
    /// Fields are read in a fixed order: texture count and names, line spacing, glyph count, then
    /// nine ints per glyph. Content built for this reader must store them in that order.
    /// </summary>
    public sealed class BitmapFontReader : ContentTypeReader<BitmapFont>
    {
        protected override BitmapFont Read(ContentReader reader, BitmapFont existingInstance)
        {
            // Read the texture data.
            int textureCount = reader.ReadInt32();
            List<string> textureNames = new List<string>();
            List<Texture2D> textureList = new List<Texture2D>();
            for (int i = 0; i < textureCount; ++i) {
                // Read the relative name
                string relativeName = reader.ReadString();
                // Load the actual texture
                textureList.Add(reader.ContentManager.Load<Texture2D>(GetRelativeAssetName(reader, relativeName)));
                // Save the relative name for truing to find duplicates within the reader chain
                textureNames.Add(relativeName);
            }

            // Read the general data regarding the font as a whole.
            int lineSpacing = reader.ReadInt32();
            int numGlyphs = reader.ReadInt32();

            // Read each glyph into a BitmapFontRegion.
            var regionDictionary = new Dictionary<int, BitmapFontRegion>();
            // A character listed twice keeps its last entry.
            for (int i = 0; i < numGlyphs; ++i) {
                int character = reader.ReadInt32();
                int textureIndex = reader.ReadInt32();
                int sourceRectangleX = reader.ReadInt32();
                int sourceRectangleY = reader.ReadInt32();
                int sourceRectangleWidth = reader.ReadInt32();
                int sourceRectangleHeight = reader.ReadInt32();
                int xOffset = reader.ReadInt32();
                int yOffset = reader.ReadInt32();
                int xAdvance = reader.ReadInt32();
                var sourceRectangle = new Rectangle(sourceRectangleX, sourceRectangleY, sourceRectangleWidth, sourceRectangleHeight);
                // textureIndex must be below textureCount, or the list indexer throws.
                regionDictionary[character] = new BitmapFontRegion(textureList[textureIndex], sourceRectangle, character, xOffset, yOffset, xAdvance);
            }

            return new BitmapFont(textureList, regionDictionary, lineSpacing);
        }

        /// <summary>
        /// Recombines a parent asset path and a relative one into an absolute path and strips the last extension.
        /// </summary>
        /// <param name="contentReader"> The content reader where the path is stored.</param>
        /// <param name="relativeName"> The path to append.</param>
        /// <returns> contentReader.AssetName + relative name without its last extension.</returns>
        static string GetRelativeAssetName(ContentReader contentReader, string relativeName)
        {
            // Example: asset "Fonts/Main" with "../Textures/main_0.png" becomes
            // "Fonts/../Textures/main_0", then "Textures/main_0". Backslashes become '/' so
            // ShortenRelativePath finds "/../" written either way.
            return ShortenRelativePath(RemoveExtension(Path.Combine(Path.GetDirectoryName(contentReader.AssetName), relativeName).Replace('\\', '/')));
        }

        /// <summary>
        /// Removes the last extension from the specified path.
        /// </summary>
        /// <param name="path"> An absolute file path.</param>
        /// <returns> The specified path without its last extension.</returns>
        static string RemoveExtension(string path)
        {
            // ChangeExtension with null drops the last extension and its dot; TrimEnd then removes
            // any dots left at the end.
            return Path.ChangeExtension(path, null).TrimEnd('.');
        }

        /// <summary>
        /// Removes redundant directories ("Folder/../") from the specified relative path.
        /// </summary>
        /// <param name="relativePath"> The original relative path.</param>
        /// <returns> The shortened relative path.</returns>
        static string ShortenRelativePath(string relativePath)
        {
            // Each pass removes the first "folder/../" pair and searches again from the start. A
            // leading "../" has no slash before it and is kept.
            for (int searchIndex = relativePath.IndexOf("/../", System.StringComparison.Ordinal); searchIndex != -1;
                 searchIndex = relativePath.IndexOf("/../", System.StringComparison.Ordinal)) {
                // Example: "a/b/../c" finds "/../" at 3; the folder starts at 2, five characters
                // go, leaving "a/c".
                int separatorIndex = relativePath.LastIndexOf('/', searchIndex - 1) + 1;
                relativePath = relativePath.Remove(separatorIndex, searchIndex + 4 - separatorIndex);
            }
            return relativePath;
        }
    }
}
