/*
 * Fetches the file at a URL and hands a flag and the bytes to a callback.
 */
using System;

namespace PaintCraft.Services {
    public interface IServerFileService {
        void DownloadFile(string url, Action<bool, byte[]> feedback);
    }
}
