/*
 * Keeps scanned documents and scanning sessions in static in-memory collections shared by the
 * whole process. Each document's ID is its position in DocumentList, and CreateSession numbers
 * sessions by the current count of DocumentsInSession, storing a preset and an empty ID list under
 * that number. InsertDocumentForSession stores the document and then records its ID under the
 * session, and GetDocumentsOfSession maps those IDs back to documents through their list
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneRex.Model.Entity;
using System.Windows.Forms;

namespace CyroRo
{
    public class Document
    {
        public int ID { get; set; }
        public string ScannedDocument { get; set; }
    }

    public static class DocumentStore
    {
        public static List<Document> DocumentList = new List<Document>();

        /// <summary>
        /// Key: Session ID (Index in the list)
        /// Value: Document id list
        /// </summary>
        public static Dictionary<int, List<int>> DocumentsInSession = new Dictionary<int, List<int>>();

        /// <summary>
        /// Key: SessionID
        /// Value: ScannerPreset record for this session
        /// </summary>
        public static Dictionary<int, ScannerPreset> PresetOfSession = new Dictionary<int, ScannerPreset>();

        /// <summary>
        /// Push a new document to the store
        /// </summary>
        /// <param name="documentString"></param>
        /// <returns></returns>
        public static int InsertDocument(string documentString)
        {
            // The ID is the list position the document is about to take, so IDs run 0, 1, 2 and
            // GetDocument can index DocumentList by ID; with 3 documents stored, the new one gets
            // ID 3.
            int id = DocumentList.Count;
            Document doc = new Document
            {
                ID = id,
                ScannedDocument = documentString
            };
            DocumentList.Add(doc);
            return id;
        }

        public static int CreateSession(ScannerPreset withPreset)
        {
            // The new session's key is the current session count, and a preset already stored
            // under that key is overwritten, since Dictionary.Add would throw on a duplicate key.
            if (
                PresetOfSession.Keys.Contains(DocumentsInSession.Count)
                )
                PresetOfSession[DocumentsInSession.Count] = withPreset;
            else
                PresetOfSession.Add(DocumentsInSession.Count, withPreset);

            DocumentsInSession.Add(DocumentsInSession.Count, new List<int>());
            // Adding raised the count by one, so Count - 1 is the key just added; with 2 sessions,
            // the new session gets ID 2.
            return DocumentsInSession.Count - 1;
        }

        public static int InsertDocumentForSession(string documentString, int sessionID)
        {
            int id = InsertDocument(documentString);

            // A session ID with no entry yet gets a new list holding this document, so no preset
            // is recorded for it.
            if (DocumentsInSession.Keys.Contains(sessionID))
                DocumentsInSession[sessionID].Add(id);
            else
                DocumentsInSession.Add(sessionID, new List<int> { id });

            return id;
        }

        /// <summary>
        /// Returns all the documents associated with a specific scanning session
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public static List<Document> GetDocumentsOfSession(int sessionID)
        {
            List<Document> documentList = new List<Document>();

            // Throws KeyNotFoundException for a session with no entry; documents come back in
            // insertion order.
            foreach (var documentID in DocumentsInSession[sessionID])
                documentList.Add(DocumentList[documentID]);

            return documentList;
        }


        public static Document GetDocument(int id)
        {
            // An ID outside the list throws ArgumentOutOfRangeException.
            return DocumentList[id];
        }
    }
}
