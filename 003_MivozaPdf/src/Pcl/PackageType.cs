/*
 * Wraps a stream and reads raw data from it: single bytes through DisconnectServer, byte blocks
 * through ListAspect, and multi-byte numbers through virtual methods whose base versions read
 * nothing and return fixed defaults (-1 or 0), so a subclass such as VectorOptions has to supply
 * the real decoding.
 */
using System;
using System.IO;

namespace Mivoza.Pdf.Pcl
{
    internal class PackageType
    {
        protected System.IO.Stream currentUserData;

        internal PackageType(System.IO.Stream stream) 
        {
            this.currentUserData = stream;
        }

        internal System.IO.Stream CopyMenuItem { get { return currentUserData; } }

        internal virtual int DisconnectServer()
        {
            return currentUserData.ReadByte();
        }

        /// <summary>
        /// Makes a single Read call, so it can return fewer than count bytes: an empty read gives
        /// null, and a short read, for example 3 of 8 bytes, is trimmed to a 3-byte array.
        /// </summary>
        internal byte[] ListAspect(int count)
        {
            byte[] buffer = new byte[count];
            
            int bytesRead = this.currentUserData.Read(buffer, 0, buffer.Length);
            
            if (bytesRead <= 0)
                return null;
            
            if (bytesRead != count)
            {
                byte[] result = new byte[bytesRead];
                
                Buffer.BlockCopy(buffer, 0, result, 0, bytesRead);
                
                buffer = result;
            }
            
            return buffer;
        }

        internal virtual short CheckView()
        {
            return -1;
        }
        
        internal virtual ushort DetachAspect()
        {
            return 0;
        }
        
        internal virtual int GenerateBitmap()
        {
            return -1;
        }
        
        internal virtual uint AllocateDrive()
        {
            return 0;
        }
    }
}
