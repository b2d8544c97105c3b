using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Shared.Client.DeviceClaims.Interfaces;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// Answers the controller's questions about this machine. A missing file is an error (the
    /// claim is null); this machine has no Windows services and no registry, so those are
    /// not present.
    /// </summary>
    public class OnDemandClaimProvider : IOnDemandClaimProvider {
        public object FileExists(string path) {
            return File.Exists(path);
        }

        public object FileSize(string path) {
            return Existing(path).Length;
        }

        public object FileCreated(string path) {
            return Existing(path).CreationTimeUtc;
        }

        public object FileUpdated(string path) {
            return Existing(path).LastWriteTimeUtc;
        }

        /// <summary>
        /// The version a file states about itself; null when it states none.
        /// </summary>
        public object FileVersion(string path) {
            return FileVersionInfo.GetVersionInfo(Existing(path).FullName).FileVersion;
        }

        public object FileSHA512(string path) {
            using (var file = Existing(path).OpenRead()) {
                return Convert.ToHexString(SHA512.HashData(file)).ToLowerInvariant();
            }
        }

        public object ProcessRunning(string name) {
            return ProcessNames().Contains(name);
        }

        public object ProcessList() {
            return ProcessNames();
        }

        public object ServiceRunning(string name) {
            return false;
        }

        public object ServiceList() {
            return new List<string>();
        }

        public object RegExists(string path) {
            return false;
        }

        public object RegQuery(string path) {
            return null;
        }

        private static FileInfo Existing(string path) {
            var file = new FileInfo(path);
            return file.Exists ? file : throw new FileNotFoundException($"There is no file '{path}'.");
        }

        private static List<string> ProcessNames() {
            return Process.GetProcesses().Select(process => {
                using (process) {
                    return process.ProcessName;
                }
            }).Distinct().OrderBy(name => name).ToList();
        }
    }
}
