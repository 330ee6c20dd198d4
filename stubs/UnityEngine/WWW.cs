// Stand-in for the Unity engine: WWW: a file: URL is read from disk; there is no network, so any other URL fails as offline.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private string mUrl;
        private byte[] mBytes;
        private string mError;

        // The request completes at once: the file is read here, and no other scheme can be reached.
        public WWW(string url)
        {
            mUrl = url;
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

        public string url
        {
            get { return mUrl; }
        }

        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1.0f; }
        }

        public string error
        {
            get { return mError; }
        }

        public byte[] bytes
        {
            get { return mBytes; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(mBytes); }
        }

        public void Dispose()
        {
        }
    }
}
