/*
 * File access the platform provides: full names built from folders and file names, listing,
 * reading text, saving text or bytes as tasks, loading bytes, existence checks, copying and
 * deleting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PaintCraft.Services {
    public interface IFileService {
        string DefaultDirectory { get; }
        string ShareDirectory { get; }

        string GetFullName(string fileName);
        string GetFullName(string folder, string fileName);
        List<string> GetFiles(string path);
        Task<string> Read(string fileName);
        byte[] Load(string fileName);
        bool Exist(string fileName);
        Task Save(string fileName, string content);
        Task Save(string fileName, byte[] data);
        string Clone(string fileName);
        void Delete(string fileName);
    }
}
