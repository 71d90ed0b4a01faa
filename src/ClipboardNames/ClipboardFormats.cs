/*
 * Names Windows shell clipboard formats as static strings, to be passed to DataObject.SetData and
 * GetData as format names; FileDataObject uses PreferredDropEffect and InShellDragLoop. The fields
 * are public and writable, so changing one alters every later lookup that reads it.
 */
namespace ClipboardNames {
    using System;

    internal class ClipboardFormats {
        public static String ShellIdListArray = "Shell IDList Array";
        public static String ShellObjectOffsets = "Shell Object Offsets";
        public static String NetResource = "Net Resource";
        public static String FileGroupDescriptor = "FileGroupDescriptor";
        public static String FileGroupDescriptorW = "FileGroupDescriptorW";
        public static String FileContents = "FileContents";
        public static String FileName = "FileName";
        public static String FileNameUnicode = "FileNameW";
        public static String PrinterFriendlyName = "PrinterFriendlyName";
        public static String FileNameMap = "FileNameMap";
        public static String FileNameMapW = "FileNameMapW";
        public static String UniformResourceLocator = "UniformResourceLocator";
        /// <summary>
        /// Static initializers run in declaration order, so this alias receives the URL format name
        /// only because UniformResourceLocator is declared above it.
        /// </summary>
        public static string InetUrl = ClipboardFormats.UniformResourceLocator;
        public static String UniformResourceLocatorW = "UniformResourceLocatorW";
        public static String PreferredDropEffect = "Preferred DropEffect";
        public static String PerformedDropEffect = "Performed DropEffect";
        public static String PasteSucceeded = "Paste Succeeded";
        public static String InShellDragLoop = "InShellDragLoop";
        public static String DragContext = "DragContext";
        public static String MountedVolume = "MountedVolume";
        public static String PersistedDataObject = "PersistedDataObject";
        public static String TargetClsid = "TargetCLSID";
        public static String LogicalPerformedDropEffect = "Logical Performed DropEffect";
        public static String AutoplayEnumeratedIdListArray = "Autoplay Enumerated IDList Array";

        public ClipboardFormats() : base() {
        }
    }
}
