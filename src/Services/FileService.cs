/*
 * Reads, writes, copies and deletes design files. Bare names resolve against a Designs folder in
 * the user's documents, and missing folders are created on save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PaintCraft.Services {
    public class FileService : IFileService {
        private static string FolderName = "Designs";
        private static string ShareName = "Share";

        public string DefaultDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), FolderName);
        public string ShareDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ShareName);

        public string GetFullName(string fileName) {
            // Any name with a backslash is taken as a full path and returned unchanged; "cat.pcgf"
            // becomes Documents\Designs\cat.pcgf.
            if(fileName.Contains("\\")) return fileName;
            return Path.Combine(DefaultDirectory, fileName);
        }

        public string GetFullName(string folder, string fileName) {
            // Same rule, but a bare name goes into the given folder under Documents instead of
            // Designs.
            if(fileName.Contains("\\")) return fileName;
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), folder), fileName);
        }


        public List<string> GetFiles(string path) {
            // A missing folder yields an empty list rather than an exception.
            if(Directory.Exists(path) == false) return new List<string>();
            return Directory.GetFiles(path).ToList();
        }

        public async Task<string> Read(string fileName) {
            if(fileName == null || File.Exists(fileName) == false) return null;
            // Returns null for a null or missing file; the reader picks the encoding from a
            // byte-order mark when one is present.
            using(StreamReader reader = new StreamReader(fileName, true)) {
                return await reader.ReadToEndAsync();
            }
        }

        public byte[] Load(string fileName) {
            // Null or missing files give null, not an exception.
            if(fileName == null || File.Exists(fileName) == false) return null;
            return File.ReadAllBytes(fileName);
        }

        public bool Exist(string fileName) {
            return fileName != null ? File.Exists(fileName) : false;
        }

        public async Task Save(string fileName, string content) {
            string name = Path.GetFileName(fileName);
            // The directory is what remains after removing the file name from the end. An empty
            // result falls back to DefaultDirectory.
            string dir = fileName.Substring(0, fileName.Length - name.Length);
            string file = Path.Combine(GetOrCreateDirectory(dir), name);
            using(StreamWriter writer = File.CreateText(file)) {
                // WriteLineAsync adds a line break after the content, and CreateText overwrites
                // any existing file.
                await writer.WriteLineAsync(content);
            }
        }

        public async Task Save(string fileName, byte[] data) {
            string name = Path.GetFileName(fileName);
            // Splits the path the same way as the text overload.
            string dir = fileName.Substring(0, fileName.Length - name.Length);
            string file = Path.Combine(GetOrCreateDirectory(dir), name);
            using(FileStream writer = File.Create(file)) {
                await writer.WriteAsync(data, 0, data.Length);
            }
        }

        private string GetOrCreateDirectory(string path) {
            // Creates each level of the path in turn. Paths are split on backslashes only, and a
            // drive part ("C:") keeps its backslash so the next level is not drive-relative.
            var dirs = (string.IsNullOrEmpty(path) ? DefaultDirectory : path).Split("\\".ToCharArray());
            // Starting empty lets the first Path.Combine return the first segment as it is.
            string root = string.Empty;
            foreach(var d in dirs) {
                // For "C:\Data\Designs" this builds "C:\", then "C:\Data", then "C:\Data\Designs";
                // a trailing backslash adds an empty segment that leaves root unchanged.
                root = Path.Combine(root, d.EndsWith(":") ? d + "\\" : d);
                if(Directory.Exists(root) == false) {
                    Directory.CreateDirectory(root);
                }
            }
            return root;
        }

        public string Clone(string fileName) {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            bool searching = true;
            int i = 1;
            string newFilePath = null;
            // Tries suffixes _1, _2 and so on; with cat.pcgf and cat_1.pcgf present, the copy is
            // cat_2.pcgf.
            while(searching) {
                newFilePath = Path.Combine(Path.GetDirectoryName(fileName), $"{name}_{i}{extension}");
                if(File.Exists(newFilePath) == false) {
                    searching = false;
                } else {
                    i++;
                }
            }
            File.Copy(fileName, newFilePath);
            return newFilePath;
        }

        public void Delete(string fileName) {
            File.Delete(fileName);
        }
    }
}
