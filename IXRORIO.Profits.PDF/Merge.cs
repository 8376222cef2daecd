/*
 * Merges PDF files into one through a COM-visible class. A caller runs Begin, queues paths with
 * Add or AddI, then calls Merge2 with a destination. Merge2 returns 0 on success and -1 on
 * failure, and errorMsg then gives the reason. Pages are copied in queue order into a new
 * document, which is saved to a temporary file before it replaces the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using PdfSharp.Pdf.IO;
using PdfSharp.Pdf;

namespace IXRORIO.Profits.PDF {
    [ComVisible (true)]
    [ProgId ("IXRORIO.Profits.PDF.Merge")]
    [ClassInterface (ClassInterfaceType.None)]
    public class Merge : IMerge {
        /// <summary>
        /// Each entry pairs a path with a flag: true means the file is required, false means a
        /// missing file is skipped.
        /// </summary>
        IList<Tuple<string, bool>> files_to_merge;
        IList<PdfDocument> doc_to_merge;
        string dest_file;
        string _errMsg;

        public string errorMsg() {
            // Returns "unk" when no error has been recorded since Begin.
            return _errMsg == null ? "unk" : _errMsg;
        }
        void setErr(string em) {
            _errMsg = em;
        }

        public void Begin() {
            files_to_merge = new List<Tuple<string, bool>> ();
            dest_file = null;
            setErr (null);
            doc_to_merge = null;
        }
        /// <summary>
        /// Begin must run first, since it creates the queue this adds to.
        /// </summary>
        public void Add(string path) {
            files_to_merge.Add (new Tuple<string, bool> (path, true));
        }
        public void AddI(string path) {
            files_to_merge.Add (new Tuple<string, bool> (path, false));
        }

        bool loadAll() {
            doc_to_merge = new List<PdfDocument>();

            try {
                foreach (Tuple<string, bool> p in files_to_merge) {
                    // A missing optional file is skipped, but a missing required file makes Open
                    // throw, which fails the whole load.
                    if (!p.Item2 && !File.Exists (p.Item1)) {
                        continue;
                    }
                    PdfDocument doc = PdfReader.Open (p.Item1, PdfDocumentOpenMode.Import);
                    // Files with no pages are left out of the merge.
                    if (doc.PageCount > 0) {
                        doc_to_merge.Add (doc);
                    }
                }
            }
            catch (PdfReaderException e) {
                setErr (e.ToString ());
                return false;
            }
            catch (Exception e) {
                setErr (e.Message);
                return false;
            }

            return true;
        }

        public int Merge2(string path) {
        // merge into destination file ...
            try {
                dest_file = path;
                if (!loadAll ()) {
                    return -1;
                }
                PdfDocument merged = new PdfDocument();

                foreach (PdfDocument doc in doc_to_merge) {
                    foreach (PdfPage p in doc.Pages) {
                        merged.AddPage (p);
                    }
                }
                doc_to_merge.Clear();

                string tmp;
                try {
                    // Saving to a temporary file first keeps the existing destination intact if
                    // Save fails.
                    tmp = Path.GetTempFileName ();
                    merged.Save (tmp);
                }
                catch (PdfSharp.PdfSharpException e) {
                    setErr (e.ToString ());
                    return -1;
                }
                // The destination is removed only after the save succeeded, so File.Move does not
                // fail on an existing file.
                if (File.Exists (dest_file)) {
                    File.Delete (dest_file);
                }
                File.Move (tmp, dest_file);
            }
            catch (Exception e) {
                setErr (e.Message);
                return -1;
            }
            return 0;
        }
    }

    [ComVisible (true)]
    [InterfaceType (ComInterfaceType.InterfaceIsDual)]
    public interface IMerge {
        void Begin();
        void Add(string path);
        void AddI(string path);
        int Merge2(string path);
        string errorMsg();
    }
}
