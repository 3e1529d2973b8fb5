using System;
using System.IO;

namespace ConversionWizard.Tests
{
    /// <summary>A folder of a test's own, removed when the test ends.</summary>
    public sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cwtest." + Guid.NewGuid().ToString("N"));

        public TempFolder() { Directory.CreateDirectory(Path); }

        public string this[string name] { get { return System.IO.Path.Combine(Path, name); } }

        public void Dispose() { try { Directory.Delete(Path, true); } catch { } }
    }
}
