/*
 * Derives and checks the keys of the PDF Standard security handler. From the passwords it builds
 * the owner (O) and user (U) values, the file key and per-object keys, using its own RC4 routines
 * and containerLength.EditComponent. It checks supplied passwords against the /U and /O values
 * read from an encryption dictionary, using SHA-256-based checks when keys are 256 bits. The
 * static EditComponent parses the dictionary and picks a subclass, then RegisterMemory tests the
 * password as user password and, if that fails, as owner password. AllocateDeployment must run
 * before GetObjectEncryptionKey because it fills fileKey and objectKeyLength, and every SetupRC4
 * must precede the EncryptRC4 call that uses the shared stateRC4 array.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Core.Security
{
    public abstract class PdfStandardSecurityHandler : PdfSecurityHandler
    {
        /// <summary>
        /// Defaults to true, which matches the value EditComponent assumes when /EncryptMetadata is
        /// absent.
        /// </summary>
        private bool encryptMetadata = true;


        public bool EncryptMetadata
        {
            get { return encryptMetadata; }

            set
            {
                encryptMetadata = value;
                // Turning metadata encryption on moves a 40-bit key up to 128 bits; other sizes
                // are left alone, and turning it off never changes keySize. EditComponent sets
                // this before KeySize, so there the later KeySize assignment wins.
                if (encryptMetadata && keySize == 40)
                {
                    keySize = 128;
                }

            }
        }
        
        /// <summary>
        /// RC4 permutation shared by SetupRC4 and EncryptRC4; only one key schedule is live at a
        /// time, so each encryption must directly follow the SetupRC4 for its own key.
        /// </summary>
        protected byte[] stateRC4 = new byte[256];

        /// <summary>
        /// 32-byte O value, either copied from the file when one is supplied or derived in
        /// ComputeOwnerKey; RebuildContext writes it out as /O.
        /// </summary>
        protected byte[] ownerKey = new byte[32];

        private string userPassword;

        /// <summary>
        /// Bytes from BatchBuildView.QuoteIcon for the user password or, after the 40/128-bit
        /// branch of GenerateMemory, the 32-byte padded user password recovered from /O.
        /// </summary>
        private byte[] encodedUserPassword;

        /// <summary>
        /// Exactly 32 bytes after PadPasswords, truncated or filled from padBytes; it is the first
        /// input to the file key.
        /// </summary>
        private byte[] paddedUserPassword = new byte[32];

        private string ownerPassword;

        private byte[] paddedOwnerPassword = new byte[32];

        /// <summary>
        /// Key length in bits; the code branches on 40, 128 and 256, and in the RC4 paths any value
        /// other than 128 yields a 5-byte file key.
        /// </summary>
        private int keySize = 128;

        /// <summary>
        /// Set by ComputeFileKey: 16 bytes when keySize is 128, otherwise 5.
        /// </summary>
        private byte[] fileKey;

        /// <summary>
        /// Per-object key length, set only by AllocateDeployment: 16 for 128-bit keys, else 10 (5
        /// file-key bytes plus 5 object bytes). It stays 0 until then.
        /// </summary>
        private int objectKeyLength;

        /// <summary>
        /// Replaced with a fresh instance in AllocateDeployment and in the RC4 branch of
        /// GenerateMemory before any derivation uses it.
        /// </summary>
        internal Pdf.Pcl.PcitureService containerLength;

        /// <summary>
        /// Fixed 32-byte filler used to pad short passwords and as the base input of the user key.
        /// </summary>
        private byte[] padBytes = new byte[] { 40, 191, 78, 94, 78, 117, 138, 65, 100, 0, 78, 86, 255, 250, 1, 8, 46, 46, 0, 182, 208, 104, 62, 128, 47, 12, 169, 254, 100, 83, 105, 122 };


        public string UserPassword
        {
            get { return userPassword; }
            set
            {

                userPassword = value;
                if (userPassword != null)
                {
                    // PadPasswords copies this encoded form, not the string; null clears it so the
                    // full filler is used instead.
                    encodedUserPassword = Pdf.Pcl.ReferenceService.BatchBuildView.QuoteIcon(userPassword);
                }
                else
                {
                    encodedUserPassword = null;
                }

            }
        }



        public string OwnerPassword
        {
            get { return ownerPassword; }
            set
            {
                ownerPassword = value;

            }
        }

        /// <summary>
        /// 32-byte U value computed by ComputeUserKey and written as /U; TestPciture compares a
        /// file's /U against it.
        /// </summary>
        protected byte[] userKey = new byte[32];

        public virtual int KeySize
        {
            get { return keySize; }
            set { keySize = value; }
        }

        /// <summary>
        /// 0xFFFFFFFC has bits 2 to 31 set and bits 0 and 1 clear, so every flag below starts
        /// enabled. Bit positions count from zero, so 1 &lt;&lt; 2 is the PDF /P layout's bit 3.
        /// </summary>
        long permissions = 4294967292L;
        /// <summary>
        /// Enable printing document.
        /// </summary>
        public bool EnablePrint
        {
            get
            {
                // Each flag getter masks one bit, and each setter ORs that bit in or clears it
                // with the complement; no other bit is touched.
                bool result = (this.permissions & (long)(1 << 2)) == (long)(1 << 2);
                return result;
            }

            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 2);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 2));
                }
            }
        }

        /// <summary>
        /// Enable printing document with high fidelity (high quality).
        /// </summary>
        public bool HighQualityPrint
        {
            get
            {
                // Read and stored separately from EnablePrint; setting one never changes the
                // other.
                bool result = (this.permissions & (long)(1 << 11)) == (long)(1 << 11);
                return result;
            }

            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 11);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 11));
                }
            }
        }

        /// <summary>
        /// Enable modifying document.
        /// </summary>
        public bool EnableDocumentChange
        {
            get
            {
                bool result = (this.permissions & (long)(1 << 3)) == (long)(1 << 3);
                return result;
            }

            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 3);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 3));
                }
            }
        }

        /// <summary>
        /// Enable modifying annotations and fields.
        /// </summary>
        public bool EnableAnnotationsAndFieldsEdit
        {
            get
            {
                bool result = (this.permissions & (long)(1 << 5)) == (long)(1 << 5);
                return result;
            }

            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 5);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 5));
                }
            }
        }

        /// <summary>
        /// Enable filling the existing filed in form.
        /// </summary>
        public bool EnableFormsFill
        {
            get
            {
                bool result = (this.permissions & (long)(1 << 8)) == (long)(1 << 8);
                return result;
            }

            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 8);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 8));
                }
            }
        }

        /// <summary>
        /// Enable inserting or modifying pages or thumbnail images.
        /// </summary>
        public bool EnableDocumentAssembly
        {
            get
            {
                bool result = (this.permissions & (long)(1 << 10)) == (long)(1 << 10);
                return result;
            }

            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 10);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 10));
                }
            }
        }

        /// <summary>
        /// Enable content extraction and copying to clipboard.
        /// </summary>
        public bool EnableContentExtraction
        {
            get
            {
                bool result = (this.permissions & (long)(1 << 4)) == (long)(1 << 4);
                return result;
            }

            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 4);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 4));
                }
            }
        }

        /// <summary>
        /// Enable content extraction for accessibility purposes
        /// </summary>
        public bool EnableContentExtractionForAccessibility
        {
            get
            {
                bool result = (this.permissions & (long)(1 << 9)) == (long)(1 << 9);
                return result;
            }
            set
            {
                if (value)
                {
                    this.permissions = this.permissions | (long)(1 << 9);
                }
                else
                {
                    this.permissions = this.permissions & (~(long)(1 << 9));
                }
            }
        }

        int revision;

        /// <summary>
        /// Holds the /R revision. Several derivation branches treat revision 3 like a 128-bit key,
        /// and revision 6 triggers ComputeStrongHash.
        /// </summary>
        internal int UpdateCondition
        {
            get { return revision; }
            set { revision = value; }
        }

        bool metadataEncrypted;

        internal bool SaveQueue
        {
            get { return metadataEncrypted; }
            set { metadataEncrypted = value; }
        }

        /// <summary>
        /// Raw /P permission word; ComputeFileKey hashes its low 32 bits and RebuildContext writes
        /// it back.
        /// </summary>
        internal long DisposeDatabase
        {
            get { return permissions; }
            set { permissions = value; }
        }

        internal override void DisconnectGroup()
        {
            // Passing null makes ComputeOwnerKey derive O from the owner and user passwords
            // instead of copying one.
            AllocateDeployment(null);
        }

        internal virtual void AllocateDeployment(byte[] ownerValue)
        {
            // A new instance for each derivation, so state from earlier EditComponent or
            // ChangeToolbox calls does not carry over.
            containerLength = new Pdf.Pcl.PcitureService();
            // Order matters: the padded passwords feed the owner key, the owner key is part of the
            // file-key input, and the file key encrypts the user key.
            PadPasswords();
            ComputeOwnerKey(ownerValue);
            ComputeFileKey();
            ComputeUserKey();
            if (keySize == 128)
            {
                // With a 16-byte file key, 16 + 5 = 21 bytes is limited to 16; a 40-bit key gives
                // 5 + 5 = 10.
                objectKeyLength = 16;
            }
            else
            {
                objectKeyLength = 10;
            }
        }

        private void PadPasswords()
        {
            // Without a user password the whole 32-byte filler is used.
            if (this.encodedUserPassword == null)
            {
                Array.Copy(padBytes, 0, this.paddedUserPassword, 0, 32);
            }
            else
            {
                // Copies up to 32 encoded bytes, then tops the rest up from the start of the
                // filler; for example, a 5-byte password is followed by 27 filler bytes.
                Array.Copy(this.encodedUserPassword, 0, this.paddedUserPassword, 0, Math.Min(this.encodedUserPassword.Length, 32));
                if (this.encodedUserPassword.Length < 32)
                {
                    Array.Copy(padBytes, 0, this.paddedUserPassword, this.userPassword.Length, 32 - this.encodedUserPassword.Length);
                }
            }

            // The owner password is encoded on every call rather than cached; null or empty input
            // falls back to the full filler, as for the user password.
            byte[] encodedOwnerPassword = this.ownerPassword == null ? null : Pdf.Pcl.ReferenceService.BatchBuildView.QuoteIcon(this.ownerPassword);
            if (encodedOwnerPassword == null || encodedOwnerPassword.Length == 0)
            {
                Array.Copy(padBytes, 0, this.paddedOwnerPassword, 0, 32);
                return;
            }

            // Copies at most 32 encoded bytes; shorter values are topped up from the filler below.
            Array.Copy(encodedOwnerPassword, 0, this.paddedOwnerPassword, 0, Math.Min(encodedOwnerPassword.Length, 32));
            if (this.ownerPassword.Length < 32)
            {
                Array.Copy(padBytes, 0, this.paddedOwnerPassword, this.ownerPassword.Length, 32 - this.ownerPassword.Length);
            }
          
        }

        private void ComputeFileKey()
        {
            // 5 bytes (40 bits) unless keySize is exactly 128.
            fileKey = new byte[keySize == 128 ? 16 : 5];

            MemoryStream memoryStreamPdf = new MemoryStream();
            // Input order is the padded user password, the O value, the permissions, the document
            // ID and then the optional marker bytes.
            memoryStreamPdf.Write(paddedUserPassword, 0, paddedUserPassword.Length);
            memoryStreamPdf.Write(ownerKey, 0, ownerKey.Length);

            long permissionValue = DisposeDatabase;
            byte[] permissionBytes = new byte[4];
            // Low 32 bits, least significant byte first; for example, P = -4 gives FC FF FF FF.
            permissionBytes[0] = (byte)permissionValue;
            permissionBytes[1] = (byte)(permissionValue >> 8);
            permissionBytes[2] = (byte)(permissionValue >> 16);
            permissionBytes[3] = (byte)(permissionValue >> 24);
            memoryStreamPdf.Write(permissionBytes, 0, 4);

            if (documentID != null)
            {
                memoryStreamPdf.Write(documentID, 0, documentID.Length);
            }

            // Four 0xFF bytes are appended only when metadata is left unencrypted, so this flag
            // changes the resulting key.
            if (!encryptMetadata)
            {
                memoryStreamPdf.WriteByte(255);
                memoryStreamPdf.WriteByte(255);
                memoryStreamPdf.WriteByte(255);
                memoryStreamPdf.WriteByte(255);
            }

            byte[] hash = containerLength.EditComponent(memoryStreamPdf.ToArray());
            Array.Copy(hash, 0, fileKey, 0, fileKey.Length);

            // For 128-bit keys or revision 3, the first fileKey.Length bytes are fed back through
            // EditComponent 50 times, with ChangeToolbox called after each pass.
            if (keySize == 128 || revision == 3)
            {
                for (int i = 0; i < 50; i++)
                {
                    Array.Copy(containerLength.EditComponent(fileKey), 0, fileKey, 0, fileKey.Length);
                    containerLength.ChangeToolbox();
                }
            }
        }
  
        private void ComputeOwnerKey(byte[] ownerValue)
        {
            // Algorithm 3.3
            if (ownerValue != null)
            {
                // A file-supplied O is taken as is (its first 32 bytes), and derivation is
                // skipped.
                Array.Copy(ownerValue, 0, this.ownerKey, 0, this.ownerKey.Length);
                return;
            }

            // The RC4 key comes from the padded owner password, passed through EditComponent once
            // and, for 128-bit or revision 3, 50 more times.
            byte[] encryptedOwnerPassword = containerLength.EditComponent(this.paddedOwnerPassword);

            if (keySize == 128 || revision == 3)
            {
                for (int i = 0; i < 50; i++)
                {
                    encryptedOwnerPassword = containerLength.EditComponent(encryptedOwnerPassword);
                }
            }

            // The key is the first 16 or 5 bytes of that result.
            byte[] firstFileKey = new byte[keySize == 128 ? 16 : 5];

            Array.Copy(encryptedOwnerPassword, 0, firstFileKey, 0, firstFileKey.Length);

            SetupRC4(firstFileKey, 0, firstFileKey.Length);

            // The padded user password, encrypted with that key, becomes O.
            EncryptRC4(this.paddedUserPassword, 0, this.ownerKey.Length, this.ownerKey);
            if (keySize == 128 || revision == 3)
            {
                // Nineteen more passes with i from 1 to 19 each re-encrypt O in place with the key
                // XORed bytewise with i; for i = 2, a key byte 0x10 becomes 0x12. GenerateMemory
                // undoes these passes in reverse order.
                for (int i = 1; i < 20; i++)
                {
                    for (int j = 0; j < firstFileKey.Length; j++)
                    {
                        firstFileKey[j] = (byte)(encryptedOwnerPassword[j] ^ i);
                    }

                    SetupRC4(firstFileKey, 0, firstFileKey.Length);
                    EncryptRC4(ownerKey, 0, ownerKey.Length, this.ownerKey);
                }
            }
        }

        private void ComputeUserKey()
        {
            // Revision-3 style U: TestPciture checks only the first 16 bytes, and the last 16 are
            // random.
            if (keySize == 128 || revision == 3)
            {
                MemoryStream memoryStreamPdf = new MemoryStream();

                // Hashes the filler plus the document ID, not the user password; the password
                // enters only through fileKey.
                memoryStreamPdf.Write(padBytes, 0, padBytes.Length);

                if (documentID != null)
                {
                    memoryStreamPdf.Write(documentID, 0, documentID.Length);
                }

                byte[] encryptedUserPassword = containerLength.EditComponent(memoryStreamPdf.ToArray());

                // Takes the first 16 bytes of the result and then encrypts them with the file key.
                Array.Copy(encryptedUserPassword, 0, userKey, 0, 16);

                SetupRC4(fileKey, 0, fileKey.Length);

                EncryptRC4(this.userKey, 0, this.userKey.Length, this.userKey);
            
                for (int i = 1; i < 20; i++)
                {
                    for (int j = 0; j < fileKey.Length; j++)
                    {
                        // Reuses the result buffer as scratch for the XORed key; only its first
                        // fileKey.Length bytes serve as the key.
                        encryptedUserPassword[j] = (byte)(fileKey[j] ^ i);
                    }

                    SetupRC4(encryptedUserPassword, 0, fileKey.Length);
                    EncryptRC4(userKey, 0, 16, this.userKey);
                }
            
                // Bytes 16 to 31 are arbitrary filler that can differ between calls, while the
                // first 16 bytes depend only on the key inputs.
                Random rand = new Random();

                for (int i = 16; i < 32; i++)
                {
                    userKey[i] = (byte)rand.Next(256);
                }
                return;
            }

            // Revision 2 style: U is the 32-byte filler RC4-encrypted with the file key.
            SetupRC4(fileKey, 0, fileKey.Length);
            EncryptRC4(padBytes, 0, padBytes.Length, userKey);
        }

        protected byte[] GetObjectEncryptionKey(int objectID, int generationNumber, byte[] salt)
        {
            // Algorithm 3.1: encryption of data using the RC4 or AES algorithms
            //a) Obtain the object number and generation number from the object identifier of the string or stream to be encrypted. If the string is a direct object, use the identifier of the indirect object containing it.
            //b) For all strings and streams without crypt filter specifier; treating the object number and generation number as binary integers, extend original n-byte file encryption key to n + 5 bytes by appending the low-order 3 bytes of the object number and the low-order 2 bytes of the generation number in that order, low-order byte first.(n is 5 unless the value of
            //V in the encryption dictionary is greater than 1, in which case n is length / 8 )
            //c) Initialize the MD5 hash function and pass the result of step(b) as input to this function.
            //d) Use the first(n + 5) bytes, up to a maximum of 16, of the output from the MD5 hash as the key for the RC4 or AES symmetric key algorithms, along with the string or stream data to be encrypted.
            //If using the AES algorithm, the Cipher Block Chaining(CBC) mode, which requires an initialization vector, is used.
            //The block size parameter is set to 16 bytes, and the initialization vector is a 16 - byte random number that is stored as the first 16 bytes of the encrypted stream or

            //e) If using the AES algorithm, extend the encryption key an additional 4 bytes by adding the value “sAlT”, which corresponds to the hexadecimal values 0x73, 0x41, 0x6C, 0x54.
            //This step is required only for AES because it uses a different method for determining the file encryption key, as described next in algorithm 3.2a.

            byte[] tempKey = new byte[5];

            // The low 3 bytes of the object number come first, then the low 2 bytes of the
            // generation, least significant first; object 0x012345 with generation 1 gives 45 23
            // 01 01 00.
            tempKey[0] = (byte)objectID;
            tempKey[1] = (byte)(objectID >> 8);
            tempKey[2] = (byte)(objectID >> 16);
            tempKey[3] = (byte)generationNumber;
            tempKey[4] = (byte)(generationNumber >> 8);

            MemoryStream memoryStreamPdf = new MemoryStream();
            memoryStreamPdf.Write(fileKey, 0, fileKey.Length);

            memoryStreamPdf.Write(tempKey, 0, tempKey.Length);

            // A non-null salt is appended after the object bytes, before hashing.
            if (salt != null)
            {
                memoryStreamPdf.Write(salt, 0, salt.Length);
            }

            byte[] buffer = containerLength.EditComponent(memoryStreamPdf.ToArray());

            // Requires AllocateDeployment first: objectKeyLength is 0 before then, and the
            // returned key would be empty.
            byte[] objectKey = new byte[objectKeyLength];

            // The hash result must be at least objectKeyLength bytes, which is at most 16.
            Array.Copy(buffer, 0, objectKey, 0, objectKeyLength);

            return objectKey;
        }

        /// <summary>
        /// RC4 key schedule: resets stateRC4 to the identity permutation, then mixes in key bytes
        /// offset to offset+length-1, cycling through the key. length must be positive.
        /// </summary>
        protected void SetupRC4(byte[] key, int offset, int length)
        {
            int a = 0;
            int b = 0;

            for (int i = 0; i < 256; i++)
            {
                this.stateRC4[i] = (byte)i;
            }

            byte temp;

            for (int i = 0; i < 256; i++)
            {
                b = (key[a + offset] + this.stateRC4[i] + b) & 0xff;

                temp = this.stateRC4[i];
                this.stateRC4[i] = this.stateRC4[b];
                this.stateRC4[b] = temp;

                a = (a + 1) % length;
            }
        }

        /// <summary>
        /// RC4 keystream: XORs length bytes of dataIn, starting at offset, into dataOut from index
        /// 0. The counters restart at zero on every call, so each call needs its own SetupRC4 just
        /// before. dataIn and dataOut may be the same array with offset 0, since each byte is read
        /// before it is written.
        /// </summary>
        protected void EncryptRC4(byte[] dataIn, int offset, int length, byte[] dataOut)
        {
            length += offset;
            byte temp;
            int b = 0;
            int a = 0;
            for (int i = offset; i < length; i++)
            {
                b = (b + 1) & 0xff;
                a = (this.stateRC4[b] + a) & 0xff;

                temp = this.stateRC4[b];
                this.stateRC4[b] = this.stateRC4[a];
                this.stateRC4[a] = temp;

                dataOut[i - offset] = (byte)(dataIn[i] ^ this.stateRC4[(this.stateRC4[b] + this.stateRC4[a]) & 0xff]);
            }
        }

        internal bool TestPciture(byte[] userValue, byte[] ownerValue)
        {
            // Algorithm 3.6: Authenticating the user password

            bool result = true;

            // In the 256-bit path, /U bytes 32 to 39 hold the validation salt, and the password
            // hash must match /U bytes 0 to 31.
            if (keySize == 256)
            {
                byte[] validationSalt = new byte[8];
                byte[] keySalt = new byte[8];

                Array.Copy(userValue, 32, validationSalt, 0, 8);
                Array.Copy(userValue, 40, keySalt, 0, 8);

                string passwordString = this.userPassword ?? String.Empty;

                // Passed through WindowHelper.DeleteDrive before UTF-8 encoding, then cut to at
                // most 127 bytes.
                string normalized = Pdf.Pcl.WindowHelper.DeleteDrive(passwordString);

                byte[] passwordStringUTF8 = System.Text.Encoding.UTF8.GetBytes(normalized);

                int passwordLength = passwordStringUTF8.Length > 127 ? 127 : passwordStringUTF8.Length;

                // The hash input is the password bytes followed by the 8-byte salt; a 10-byte
                // password gives 18 bytes.
                byte[] validationBytes = new byte[passwordLength + 8];

                Array.Copy(passwordStringUTF8, 0, validationBytes, 0, passwordLength);

                Array.Copy(validationSalt, 0, validationBytes, passwordLength, 8);

                Pdf.Pcl.Sha256Digest sha256 = new Pdf.Pcl.Sha256Digest();

                byte[] hash = sha256.CleanEditor(validationBytes);

                // Revision 6 feeds the SHA-256 result and the truncated password into
                // ComputeStrongHash, while revision 5 keeps the plain SHA-256 value.
                if (revision == 6)
                {
                    if (passwordLength < passwordStringUTF8.Length)
                    {
                        byte[] temp = new byte[passwordLength];

                        System.Buffer.BlockCopy(passwordStringUTF8, 0, temp, 0, passwordLength);

                        passwordStringUTF8 = temp;
                    }

                    hash = ComputeStrongHash(passwordStringUTF8, hash, null);
                }

                for (int i = 0; i < 32; i++)
                {
                    if (userValue[i] != hash[i])
                    {
                        result = false;
                        break;
                    }
                }
            }

            else
            {
                // The RC4 path recomputes everything from the current passwords, reusing the
                // file's /O so ownerKey is not re-derived, and then compares U. As a side effect,
                // fileKey and objectKeyLength are left ready for object keys.
                this.AllocateDeployment(ownerValue);
                // Only 16 bytes are compared for 128-bit keys or revision 3, matching the random
                // tail ComputeUserKey writes; otherwise all 32 are compared.
                int length = keySize == 128 || revision == 3 ? 16 : 32;

                for (int i = 0; i < length; i++)
                {
                    if (userValue[i] != this.userKey[i])
                    {
                        result = false;
                        break;
                    }
                }
            }
            
            return result;
        }

        internal bool GenerateMemory(byte[] userValue, byte[] ownerValue)
        {
            // AES256
            if (keySize == 256)
            {
                // For 256-bit keys, the owner check takes /O bytes 32 to 39 as the validation salt
                // and also hashes the first 48 bytes of /U.
                byte[] ownerValidationSalt = new byte[8];
                byte[] ownerKeySalt = new byte[8];

                Array.Copy(ownerValue, 32, ownerValidationSalt, 0, 8);

                Array.Copy(ownerValue, 40, ownerKeySalt, 0, 8);

                string passwordString = ownerPassword ?? String.Empty;

                string normalized = Pdf.Pcl.WindowHelper.DeleteDrive(passwordString);
                
                byte[] passwordStringUTF8 = System.Text.Encoding.UTF8.GetBytes(normalized);

                int passwordLength = passwordStringUTF8.Length > 127 ? 127 : passwordStringUTF8.Length;

                // The input is the password bytes, 8 salt bytes, then 48 bytes of /U; a 10-byte
                // password gives 66 bytes. EditComponent has already required /U to be at least 48
                // bytes.
                byte[] validationBytes = new byte[passwordLength + 8 + 48];

                Array.Copy(passwordStringUTF8, 0, validationBytes, 0, passwordLength);

                Array.Copy(ownerValidationSalt, 0, validationBytes, passwordLength, 8);

                Array.Copy(userValue, 0, validationBytes, passwordLength + 8, 48);

                Pdf.Pcl.Sha256Digest sha256 = new Pdf.Pcl.Sha256Digest();

                byte[] hash = sha256.CleanEditor(validationBytes);

                if (revision == 6)
                {
                    // Revision 6 passes exactly 48 bytes of /U into ComputeStrongHash.
                    if (userValue.Length > 48)
                    {
                        byte[] temp = new byte[48];

                        System.Buffer.BlockCopy(userValue, 0, temp, 0, 48);

                        userValue = temp;
                    }

                    if (passwordLength < passwordStringUTF8.Length)
                    {
                        byte[] temp = new byte[passwordLength];

                        System.Buffer.BlockCopy(passwordStringUTF8, 0, temp, 0, passwordLength);

                        passwordStringUTF8 = temp;
                    }

                    hash = ComputeStrongHash(passwordStringUTF8, hash, userValue);
                }

                bool result = true;

                for (int i = 0; i < 32; i++)
                {         
                    if (ownerValue[i] != hash[i])
                    {
                        result = false;
                        break;
                    }
                }

                return result;
            }

            else
            {
                // 40,128
                this.containerLength = new Pdf.Pcl.PcitureService();
                PadPasswords();

                // Rebuilds the same RC4 key that ComputeOwnerKey would derive from the owner
                // password.
                byte[] hashedOwnerPassword = containerLength.EditComponent(this.paddedOwnerPassword);

                if (keySize == 128 || revision == 3)
                {
                    for (int i = 0; i < 50; i++)
                    {
                        hashedOwnerPassword = containerLength.EditComponent(hashedOwnerPassword);
                    }
                }

                byte[] firstFileKey = new byte[keySize == 128 ? 16 : 5];

                Array.Copy(hashedOwnerPassword, 0, firstFileKey, 0, firstFileKey.Length);
                byte[] decryptedUserPassword = new byte[32];

                // A single decryption is used only for 40-bit keys outside revision 3; RC4
                // decryption is the same operation as encryption.
                if (keySize == 40 && revision != 3)
                {
                    SetupRC4(firstFileKey, 0, firstFileKey.Length);
                    EncryptRC4(ownerValue, 0, decryptedUserPassword.Length, decryptedUserPassword);
                }
                else
                {
                    Array.Copy(ownerValue, 0, decryptedUserPassword, 0, decryptedUserPassword.Length);

                    // Undoes ComputeOwnerKey's passes in reverse order: i runs from 19 down to 1,
                    // then i = 0, which is the unmodified key.
                    for (int i = 19; i >= 0; i--)
                    {
                        for (int j = 0; j < firstFileKey.Length; j++)
                        {
                            firstFileKey[j] = (byte)(hashedOwnerPassword[j] ^ i);
                        }
                        SetupRC4(firstFileKey, 0, firstFileKey.Length);
                        EncryptRC4(decryptedUserPassword, 0, decryptedUserPassword.Length, decryptedUserPassword);
                    }
                }

                // The recovered bytes are treated as the user password; being 32 bytes long,
                // PadPasswords uses them unpadded. The UserPassword getter still returns the
                // original string.
                encodedUserPassword = decryptedUserPassword; 

                // The owner password counts as valid only if the recovered user password then
                // passes the user check.
                bool result = this.TestPciture(userValue, ownerValue);

                return result;
            }
        }

        /// <summary>
        /// Algorithm 2.B: Computing a hash (revision 6) 
        /// </summary>
        protected byte[] ComputeStrongHash(byte[] password, byte[] k, byte[] u)
        {
            // Index 0, 1 or 2 selects which of these three digests hashes the next round.
            Pdf.Pcl.MenuItemTree[] hash = new Pdf.Pcl.MenuItemTree[3] { new Pdf.Pcl.Sha256Digest(), new Pdf.Pcl.Sha384Or512Digest(384), new Pdf.Pcl.Sha384Or512Digest(512) };
           
            // Sized for the largest input: 64 repetitions of at most 127 password bytes, a 64-byte
            // k and 48 bytes of u come to 15,296 bytes.
            byte[] repetitionSequence = new byte[65536];
           
            byte[] aesKey = new byte[16];
            byte[] aesInitVector = new byte[16];
            int blockLength = 0;
            int lastByte = 1;
            byte[] tempResult = new byte[65536];
       
            // Runs at least 64 rounds (r = 0 to 63); from r = 64 on, it continues while the last
            // encrypted byte exceeds r - 32. At r = 64, a last byte of 40 gives 32 < 40, so
            // another round runs. The initial lastByte = 1 is never used for reading, because r <
            // 64 short-circuits.
            for (int r = 0; r < 64 || r - 32 < tempResult[lastByte - 1]; r++)
            {
                blockLength = 0;
                // Builds 64 copies of password, k and, for owner checks, u; the total is always a
                // multiple of 16. A 5-byte password with a 32-byte k gives 37 × 64 = 2,368 bytes.
                for (int j = 0; j < 64; j++)
                {
                    Buffer.BlockCopy(password, 0, repetitionSequence, blockLength, password.Length);
                    blockLength += password.Length;

                    Buffer.BlockCopy(k, 0, repetitionSequence, blockLength, k.Length);
                    blockLength += k.Length;

                    if (u != null)
                    {
                        Buffer.BlockCopy(u, 0, repetitionSequence, blockLength, u.Length);
                        blockLength += u.Length;
                    }
                }

                lastByte = blockLength;

                // Key and IV are the first and second 16 bytes of the current k, which is always
                // at least 32 bytes.
                Buffer.BlockCopy(k, 0, aesKey, 0, 16);
                Buffer.BlockCopy(k, 16, aesInitVector, 0, 16);

                // Encrypt "repetitionSequence" block
                var aes = new Pdf.Pcl.DeploymentSettings();
                aes.CopyMenuItem(true, aesInitVector, aesKey);

                blockLength = 0;
                // Processes the sequence 16 bytes at a time into tempResult.
                for (; blockLength < lastByte; blockLength += 16)
                {
                    aes.OpenStream(repetitionSequence, blockLength, tempResult, blockLength);
                }

                // Find out what hash-function we must use for the next round
                int hashId = 0;
                // Adds the first 16 output bytes modulo 3, keeping the running value reduced;
                // bytes summing to 100 give 100 mod 3 = 1, the second digest.
                for (int i = 0; i < 16; i++)
                {
                    hashId = hashId % 3;
                    hashId += tempResult[i] % 3;
                    hashId = hashId % 3;
                }

                // The new k is 32, 48 or 64 bytes long, which changes the length of the next
                // round's sequence.
                k = hash[hashId].CleanEditor(tempResult, 0, lastByte);

            }
          
            // Only the first 32 bytes of the final k are returned.
            if (k.Length > 32)
            {
                byte[] tempKey = new byte[32];
                Buffer.BlockCopy(k, 0, tempKey, 0, 32);
                k = tempKey;
            }

            return k;
        }


        /// <summary>
        /// Returns its input unchanged; this class applies no cipher to object data here.
        /// </summary>
        internal override byte[] ExitAssembly(byte[] cipherStream, int objectId, int generationNumber)
        {
            return cipherStream;
        }

        /// <summary>
        /// Likewise returns the input unchanged.
        /// </summary>
        internal override byte[] TestSymbol(byte[] cipherStream, int objectId, int generationNumber)
        {
            return cipherStream;
        }

        /// <summary>
        /// Builds the encryption dictionary from current state: /Length is keySize in bits, and /O
        /// and /U are the 32-byte ownerKey and userKey.
        /// </summary>
        internal override PdfCosDictionaryContainer RebuildContext()
        {
            PdfCosDictionaryContainer dict = new PdfCosDictionaryContainer();
            dict[PdfNames.Filter] = PdfNames.Standard;
            dict[PdfNames.Length] = new Core.Cos.PdfCosNumber(keySize);
            dict[PdfNames.O] = new PdfCosString(ownerKey);
            dict[PdfNames.U] = new PdfCosString(userKey);
            // The long is cast to int, so the default 4294967292 is written as -4.
            dict[PdfNames.P] = new PdfCosNumber((int)permissions);
         
            return dict;
        }

        internal static PdfSecurityHandler RegisterMemory(PdfCosDictionaryContainer encDictionary, byte[] documentId, string password)
        {
            // Without an encryption dictionary, a PathInvoker is returned and no password is
            // checked.
            if (encDictionary == null)
            {
                return new Pdf.Pcl.PathInvoker();
            }

            byte[] u, o, ue, oe, perms;

            PdfStandardSecurityHandler result = EditComponent(encDictionary, documentId, password, out u, out o, out ue, out oe, out perms);

            // The same password string was stored as both user and owner password. It is tried as
            // user password first, then as owner password when /O exists, and the call throws if
            // both fail.
            bool userPasswordValid = result.TestPciture(u, o);

            if (!userPasswordValid)
            {
                bool ownerPasswordValid = o != null && result.GenerateMemory(u, o);

                if (!ownerPasswordValid)
                {
                    throw new Exceptions.PdfInvalidPasswordException("Can not decrypt pdf file. Invalid password.");
                }
            }

            // 256-bit handlers receive the /U, /UE, /O, /OE and /Perms values plus which password
            // matched; the cast expects a PdfAesSecurityHandler.
            if (result.KeySize == 256)
            {
                (result as PdfAesSecurityHandler).OrderDisk(userPasswordValid, u, ue, o, oe, perms);
            }

            return result;
        }

        internal static PdfStandardSecurityHandler EditComponent(PdfCosDictionaryContainer encDictionary, byte[] documentId, string password, out byte[] u, out byte[] o, out byte[] ue, out byte[] oe, out byte[] perms)
        {
            // Only the /Standard filter is accepted.
            string str = encDictionary.EditComponent("/Filter", "");

            if (str != "/Standard")
            {
                throw new Exceptions.PdfEncryptionException("Unknown encryption filter.");
            }

            int v = encDictionary.RegisterMemory("/V", -1);

            int r = encDictionary.RegisterMemory("/R", -1);

            // Accepted (V, R) pairs are (1,2), (1,3), (2,2), (2,3), (4,4), (5,5) and (5,6);
            // anything else throws, including a missing key read as -1.
            if (!((v == 1 && r == 2) || (v == 1 && r == 3) || (v == 2 && r == 3) || (v == 2 && r == 2) || (v == 5 && r == 5)|| (v == 5 && r == 6) || (v == 4 && r == 4)))
            {
                throw new Exceptions.PdfEncryptionException("Unknown encryption algorithm.");
            }

            // /P is read as a number and converted to long; when absent it is -1, with all bits
            // set.
            long p = (long)encDictionary.GenerateMemory("/P", -1d);

            int length = encDictionary.RegisterMemory("/Length", -1);

            // /U is required; /O, /UE, /OE and /Perms may be null.
            u = encDictionary.DeleteMethod("/U", null);

            if (u == null)
            {
                throw new Exceptions.PdfEncryptionException("/U key is mising.");
            }

            o = encDictionary.DeleteMethod("/O", null);

            ue = encDictionary.DeleteMethod("/UE", null);

            oe = encDictionary.DeleteMethod("/OE", null);

            perms = encDictionary.DeleteMethod("/Perms", null);
            
            PdfStandardSecurityHandler result = null;

            // For these revisions the cipher comes from the crypt filter named by /StmF. If /CF or
            // that filter entry is missing, an encryption exception is thrown.
            if ( (v == 4 && r == 4) || (v == 5 && r == 6) || (v == 5 && r == 5))
            {
                // The /StmF name is the key into /CF; a /CFM of /AESV2 or /AESV3 selects the AES
                // handler, and any other value selects the RC4 handler.
                string stmF = encDictionary.EditComponent("/StmF", "");
               
                PdfCosDictionary cfDict = encDictionary[PdfNames.CF] as PdfCosDictionary;

                if (cfDict != null)
                {
                    PdfCosDictionary stdCF = cfDict[stmF] as PdfCosDictionary;

                    if (stdCF != null)
                    {
                        string cfm = stdCF.EditComponent("/CFM", "");

                        if (cfm == "/AESV2" || cfm == "/AESV3")
                        {
                            result = new PdfAesSecurityHandler();
                            // Revision 6 turns on UseEnhancedPasswordValidation.
                            if(r == 6)
                            {
                                (result as PdfAesSecurityHandler).UseEnhancedPasswordValidation = true;
                            }
                        }
                        else
                        {
                            result = new PdfRc4SecurityHandler();
                        }
                    }
                }

                if (result == null)
                {
                    throw new Exceptions.PdfEncryptionException("Unknown encryption algorithm.");
                }

                // Read only for V4 and V5 and defaults to true. It is set before KeySize, so any
                // 40-to-128 change it makes is overwritten below.
                result.EncryptMetadata = encDictionary.DisconnectEmulator("/EncryptMetadata", true);
            }
            else
            {
                // V1 and V2 always use the RC4 handler.
                result = new PdfRc4SecurityHandler(); 
            }

            result.DisposeDatabase = p;
            result.UpdateCondition = r;
            // One password string fills both roles, so RegisterMemory can test it as each.
            result.UserPassword = password;
            result.OwnerPassword = password;
            result.ReplaceActivity = documentId;

            // V1 fixes 40-bit keys; otherwise /Length is taken as the key size in bits.
            if (v == 1)
            {
                result.KeySize = 40;
            }
            else
            {
                result.KeySize = length;
            }

            // Revision 5 or 6, or a 256-bit key, needs /U and /O of at least 48 bytes (a 32-byte
            // hash plus two 8-byte salts); older revisions need 32.
            int minKeyValueLength = (r >= 5 || result.KeySize == 256) ? 48 : 32;

            if (u.Length < minKeyValueLength || (o != null && o.Length < minKeyValueLength))
            {
                throw new Exceptions.PdfEncryptionException("/U or /O value is too short.");
            }

            return result;
        }
    }
}
