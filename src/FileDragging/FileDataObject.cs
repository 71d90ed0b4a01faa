/*
 * Offers archive entries to a drop or paste as files in the temp folder, writing the files only
 * when a drop target first asks for the file list. The constructor turns each entry into one or
 * two temp paths, depending on the conversion flags. It publishes them as FileDrop together with a
 * copy drop effect and an InShellDragLoop value of 1. GetData extracts or converts every pending
 * file on the first FileDrop request made after that value has been set to zero through SetData.
 */
namespace FileDragging {
    using ClipboardNames;
    using H;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    internal class FileDataObject : DataObject {
        private bool extracted;
        private Bigfile bigfile;
        /// <summary>
        /// One item per output file; a converted .mul entry contributes two items with the same
        /// source entry.
        /// </summary>
        private readonly LinkedList<PendingFile> pendingFiles;
        private bool convertAudio;
        private bool convertImages;
        private bool prefixHash;
        private bool includeName;

        public FileDataObject(Bigfile bigfile, IEnumerable<IndexEntry> entries, [MarshalAs(UnmanagedType.U1)] bool convertAudio, [MarshalAs(UnmanagedType.U1)] bool convertImages, [MarshalAs(UnmanagedType.U1)] bool prefix, [MarshalAs(UnmanagedType.U1)] bool withName) : base() {
            this.bigfile = bigfile;
            this.pendingFiles = new LinkedList<PendingFile>();
            this.convertAudio = convertAudio;
            this.convertImages = convertImages;
            this.prefixHash = prefix;
            this.includeName = withName;

            foreach (IndexEntry entry in entries) {
                String[] names = this.GetFileNames(entry);
                for (int n = 0; n < names.Length; n++) {
                    PendingFile pending = default(PendingFile);
                    pending.Source = entry;
                    pending.TempPath = FileDataObject.GetTempFilePath(names[n]);
                    this.pendingFiles.AddLast(pending);
                }
            }

            String[] paths = new String[this.pendingFiles.Count];
            int index = 0;
            foreach (PendingFile pending in this.pendingFiles) {
                paths[index] = pending.TempPath;
                index = index + 1;
            }

            this.SetData(DataFormats.FileDrop, paths);
            this.SetData(ClipboardFormats.PreferredDropEffect, DragDropEffects.Copy);
            // Extraction waits for this value to become zero, so requests during the drag loop
            // write no files.
            this.SetData(ClipboardFormats.InShellDragLoop, 1);
        }

        public override void SetData(String format, Object data) {
            base.SetData(format, data);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsInShellDragLoop() {
            return (int)base.GetData(ClipboardFormats.InShellDragLoop) != 0;
        }

        /// <summary>
        /// Resolves a name under the temp folder; a name that would land outside it is cut to its
        /// final file name. Example: "..\a.bin" becomes temp\a.bin, while "snd\a.wav" stays
        /// temp\snd\a.wav.
        /// </summary>
        private static String GetTempFilePath(String name) {
            String baseFolder = Path.GetFullPath(Path.GetTempPath());
            // The trailing separator keeps the StartsWith test from accepting a sibling folder
            // whose name merely begins with the temp folder's name.
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                baseFolder = baseFolder + Path.DirectorySeparatorChar;
            }
            String full = Path.GetFullPath(Path.Combine(baseFolder, name));
            if (!full.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)) {
                full = Path.Combine(baseFolder, Path.GetFileName(name));
            }
            return full;
        }

        private String BuildFileName(IndexEntry entry, String name) {
            String fileName = "";
            // Eight uppercase hex digits: hash 0x1A2B gives "00001A2B".
            String hash = String.Format("{0:X8}", entry.Hash);
            // The hash prefix is added only when the name does not already start with it, as the
            // name of an entry without a known file name does.
            if (!name.StartsWith(hash) && this.prefixHash) {
                fileName = fileName + hash;
            }
            // With both flags a name reads "00001A2B#snd\x.wav"; with only the prefix flag it is
            // the hash alone.
            if (this.includeName) {
                if (fileName.Length != 0) {
                    fileName = fileName + "#";
                }
                fileName = fileName + name;
            }
            return fileName;
        }

        private String[] GetFileNames(IndexEntry entry) {
            String[] names;
            String[] single;
            // A .mul entry under audio conversion yields a .wav and a .smi path, a .raw entry
            // under image conversion yields a .bmp path, and any other entry keeps its display
            // path.
            if (this.convertAudio && entry.Resource.DisplayPath.EndsWith(".mul")) {
                names = new String[2];
                names[0] = this.BuildFileName(entry, entry.Resource.DisplayPath.Replace(".mul", ".wav"));
                names[1] = this.BuildFileName(entry, entry.Resource.DisplayPath.Replace(".mul", ".smi"));
                return names;
            }
            if (this.convertImages && entry.Resource.DisplayPath.EndsWith(".raw")) {
                single = new String[1];
                single[0] = this.BuildFileName(entry, entry.Resource.DisplayPath.Replace(".raw", ".bmp"));
                return single;
            }
            single = new String[1];
            single[0] = this.BuildFileName(entry, entry.Resource.DisplayPath);
            return single;
        }

        public override object GetData(String format) {
            Object data = base.GetData(format);
            // The base data is returned unchanged; extraction is a side effect of this request.
            if (DataFormats.FileDrop.CompareTo(format) == 0 && !this.IsInShellDragLoop() && !this.extracted) {
                foreach (PendingFile pending in this.pendingFiles) {
                    IndexEntry entry = pending.Source;
                    String path = pending.TempPath;
                    // Each file reads from the entry's partition starting at the entry's offset.
                    using (FileStream output = new FileStream(path, FileMode.Create)) {
                        using (BinaryWriter writer = new BinaryWriter(output))
                        using (BinaryReader reader = this.bigfile.GetPartition((int)entry.Partition).OpenReader((ulong)entry.Offset)) {
                            // The converter is chosen by the temp path's extension, as GetFileNames
                            // wrote it for a converted entry; any other entry is copied raw.
                            if (path.EndsWith(".wav") && entry.Resource.DisplayPath.EndsWith(".mul")) {
                                global::Collation.SamiExtractor.WriteWave(writer, reader, entry);
                            }
                            else if (path.EndsWith(".bmp") && entry.Resource.DisplayPath.EndsWith(".raw")) {
                                global::Collation.SamiExtractor.WriteBitmap(writer, reader, entry);
                            }
                            else if (path.EndsWith(".smi") && entry.Resource.DisplayPath.EndsWith(".mul")) {
                                global::Collation.SamiExtractor.ConvertSubtitles(writer, reader, entry);
                            }
                            else {
                                // 1 MiB copy buffer; each read asks for no more than the bytes
                                // still owed.
                                byte[] buffer = new byte[1048576];
                                int remaining = (int)entry.Length;
                                while (remaining > 0) {
                                    // A read of zero before Length is reached means the partition
                                    // ends early.
                                    int read = reader.Read(buffer, 0, remaining >= buffer.Length ? buffer.Length : remaining);
                                    if (read == 0) {
                                        throw new EndOfStreamException();
                                    }
                                    output.Write(buffer, 0, read);
                                    remaining = remaining - read;
                                }
                            }
                            reader.Close();
                            writer.Close();
                            output.Close();
                        }
                    }
                }
                // Set only after every file was written, so if one throws, a later FileDrop
                // request writes all of them again.
                this.extracted = true;
            }
            return data;
        }

        /// <summary>
        /// Pairs a source entry with the temp path its output goes to.
        /// </summary>
        public struct PendingFile {
            public IndexEntry Source;
            public String TempPath;
        }
    }
}
