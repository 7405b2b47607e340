/*
 * Exposes read-only application info: a version string and an IsLittleApp flag.
 */
using System;

namespace SongTextBook.Contracts
{
    public interface IAppInfo
    {
        bool IsLittleApp { get; }
        string Version { get; }
    }
}
