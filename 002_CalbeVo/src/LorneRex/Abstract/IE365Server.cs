/*
 * Declares a contract of members for directory access, scanners, scanned images and PDFs, presets
 * and a save file, with no implementation of its own. Every member returns a String and takes only
 * String parameters, so any status, flag or structured result travels as text that callers and
 * implementers must agree on.
 */
using System;

namespace LorneRex.Abstract
{
    public interface IE365Server
    {
        String TestConnection();
        String GetPluginInfo();
        String AccessDirectories(String path);
        String AccessDirectoriesWithDetails(String path);
        String getSysInfo();
        String ListScanners();
        String GetOnlineScanners();
        /// <summary>
        /// Numeric and flag settings such as dpi and isNewDocument arrive as text, so the
        /// implementer does any parsing.
        /// </summary>
        String GetScannedImages(String scanner, String size, String color, String dpi, String docType, String isNewDocument);
        String SetDestinationFolder(String path);
        String GetDestinationFolder();
        String IsScannerOnline(String scannerName);
        String IsPaperAvailable(String scannerName);
        String IsPageCountLimitExceeded();
        String GetImages(String sessionid);
        String ScanSinglePage(String sessionid);    
        String GetPDFSASURI(String listOfDocs);
        String GetPDFBase64String(String listOfDocs);
        String RemoveTempBlob(String identifier);
        /// <summary>
        /// isDefault is a String rather than a bool, in keeping with the all-text signatures.
        /// </summary>
        String AddPreset(String email, String name, String color, String size, String dpi, String thumbnailPath, String isDefault);
        String GetPresets(String email);
        String GetPreset(String id);
        String UpdatePreset(String id, String name, String color, String size, String dpi, String thumbnailPath, String isDefault);
        String RemovePreset(String id);
        String SetDefaultPreset(String id);
        String GetDefaultPreset();
        String SaveDocumentInPC(String sessionID);
        String IsDestinationDirectorySpecified();
        String AccessParentDirectory(String path);
        String CreateDefaultPresetsIfNewUser(String email);
        String DoesPresetExistWithName(String name);
        /// <summary>
        /// Takes presetID as well as name, unlike DoesPresetExistWithName.
        /// </summary>
        String DoesPresetExistWithNameWithoutID(String name, String presetID);
        String GetSaveFile();
        String DeleteSaveFile();
    }
}
