/*
 * Holds page images in a dictionary keyed by page position, and Remove and DragAndDropPage rebuild
 * it so the remaining pages are re-keyed 0..n-1 in their new order. Add and the indexer setter
 * store an image under a key the caller chooses. The indexer getter returns null for a missing
 * key, while GetPage throws. The rebuilding methods catch every exception and report it only as a
 * false return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PriratroActiveX
{
    public class RedactedPageCollection : IEnumerable
    {
        public Dictionary<int, Image> mImageDictionary { get; set; }

        public RedactedPageCollection()
        {
            mImageDictionary = new Dictionary<int, Image>();
        }

        /// <summary>
        /// Joins every key in enumeration order, each followed by "///  ", so keys 0,1,2 give "0///
        /// 1///  2///  ".
        /// </summary>
        public string ShowKeys() {
            
            string ans = "";

            foreach (int key in mImageDictionary.Keys)
            {

                ans += key.ToString() + "///  ";
              
            }

            return ans;
        
        }

        public Image this[int key]
        {
            get {

                // A missing key yields null here, whereas GetPage lets the dictionary throw
                // KeyNotFoundException.
                if (mImageDictionary.ContainsKey(key)) {
                    return mImageDictionary[key];
                } else {
                    return null;
                }

            }
            set
            {
                // The setter adds or overwrites, so unlike Add it never throws on an existing key.
                mImageDictionary[key] = value;
            }
        }

        public void Add(int key, Image value)
        {
            this.mImageDictionary.Add(key, value);
        }

        public bool Remove(int key)
        {
            try
            {
                // 1.3.9.0 EBF-58 Getting exception at "mImageDictionary.Remove(key)" when the key was not found.
                // Dictionary.Remove() doesn't perform if the key was not found.

                mImageDictionary.Remove(key);

                // Re-keys the survivors by enumeration position, e.g. keys 0,1,2,3 after Remove(1)
                // become 0,1,2; this also runs when the key was absent, and true is still returned
                // then.
                Dictionary<int, Image> newDictionary = new Dictionary<int, Image>();

                for (int count = 0; count < mImageDictionary.Count; count++)
                {
                    var imageEntry = mImageDictionary.ElementAt(count);

                    newDictionary.Add(count, imageEntry.Value);

                }

                // Refilling the same instance keeps mImageDictionary pointing at the object
                // callers may already hold.
                mImageDictionary.Clear();

                for (int count = 0; count < newDictionary.Count; count++)
                {
                    var imageEntry = newDictionary.ElementAt(count);

                    mImageDictionary.Add(count, imageEntry.Value);
                }

            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        public Image GetPage(int key)
        {
            return this.mImageDictionary[key];
        }

        public void Clear()
        {
            this.mImageDictionary.Clear();
            // After clearing, a fresh instance is assigned, so earlier references to
            // mImageDictionary keep the old, emptied one.
            mImageDictionary = new Dictionary<int, Image>();
        }

        public int Count()
        {
            return this.mImageDictionary.Count;
        }

        public bool DragAndDropPage(int dragLocation, int dropLocation)
        {
            try
            {
                var dragPage = mImageDictionary.SingleOrDefault(p => p.Key == dragLocation);
                var dropPage = mImageDictionary.SingleOrDefault(p => p.Key == dropLocation);
                // These are positions in the key array, not keys, and -1 if a location is absent;
                // the arithmetic below assumes keys already equal positions, as Remove and this
                // method leave them.
                int dragIndex = Array.IndexOf(mImageDictionary.Keys.ToArray(), dragLocation);
                int dropIndex = Array.IndexOf(mImageDictionary.Keys.ToArray(), dropLocation);

                Dictionary<int, Image> orderDict = new Dictionary<int, Image>();
                // Forward move, e.g. 5 pages A-E, drag 1 to 3: i=0 copies A, i=1 and i=2 pull C
                // and D back one key, i=3 places B and i=4 copies E, giving A C D B E.
                if (dragIndex < dropIndex)
                {
                    for (int i = 0; i < mImageDictionary.Count; i++)
                    {
                        if (i < dragIndex || i > dropIndex)
                        {
                            var page = mImageDictionary.ElementAt(i);
                            orderDict.Add(page.Key, page.Value);
                        }
                        else if (dropIndex > i && i >= dragIndex)
                        {
                            var page = mImageDictionary.ElementAt(i+1);
                            orderDict.Add(page.Key - 1, page.Value);
                        }
                        else if (i == dropIndex)
                        {
                            orderDict.Add(dropIndex, dragPage.Value);
                        }
                    }
                }
                else if (dragIndex > dropIndex)
                {
                    // Backward move, e.g. drag 3 to 1: i=1 places D under its old key 3, and i=2
                    // and i=3 take B and C from one position earlier, so the entries are added as
                    // A D B C E; the temporary keys only need to be distinct.
                    for (int i = 0; i < mImageDictionary.Count; i++)
                    {
                        if (i == dropIndex)
                        {
                            orderDict.Add(dragPage.Key, dragPage.Value);
                        }
                        else if (i > dragIndex || i < dropIndex)
                        {
                            var page = mImageDictionary.ElementAt(i);
                            orderDict.Add(page.Key, page.Value);
                        }
                        else if (dropIndex < i && i <= dragIndex)
                        {
                            var page = mImageDictionary.ElementAt(i - 1);
                            orderDict.Add(page.Key, page.Value);
                        }
                    }
                }

                // Renumbers 0..n-1 in orderDict's enumeration order; when both indexes are equal
                // nothing changes and true is returned.
                if (dragIndex != dropIndex)
                {
                    mImageDictionary.Clear();
                    for (int count = 0; count < orderDict.Count; count++)
                    {
                        var imageEntry = orderDict.ElementAt(count);
                        mImageDictionary.Add(count, imageEntry.Value);
                    }
                    orderDict.Clear();
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates KeyValuePair<int, Image> entries rather than bare images.
            return this.mImageDictionary.GetEnumerator();
        }

        #endregion
    }
}
