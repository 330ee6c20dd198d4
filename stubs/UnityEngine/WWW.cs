// Stand-in for the Unity engine: WWW: a file: URL is read from disk; there is no network, so any other URL fails as offline.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW
    {
        private byte[] mBytes;
        private string mError;

        // The request completes at once: the file is read here, and no other scheme can be reached.
        public WWW(string url)
        {
            mBytes = new byte[0];
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
            {
                try
                {
                    mBytes = File.ReadAllBytes(uri.LocalPath);
                }
                catch (Exception e)
                {
                    mError = "Couldn't open file " + uri.LocalPath + ": " + e.Message;
                }
            }
            else
            {
                string host = (uri != null) ? uri.Host : url;
                mError = "Could not resolve host: " + host + " (no network connection)";
            }
        }

        public bool isDone
        {
            get { return true; }
        }

        public string error
        {
            get { return mError; }
        }

        public byte[] bytes
        {
            get { return mBytes; }
        }

    }
}
