using System;
using System.IO;

using SBDataStorage;
using SBStringList;
#if !SB_NO_HTTP
#endif

using SBPKCS11;
using SBUtils;


namespace SBWinAzureDataStorage
{
    public partial class TElWinAzureDataStorage: TElCustomDataStorage
    {
        public void ReadObject(string ContainerName, string Name, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadObject(ContainerName, Name, Strm, Condition, DateTime, ETag, SeqNum, null, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
        }

        public void ReadObject(TElWinAzureDataStorageObject Obj, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadObject(Obj, Strm, Condition, DateTime, ETag, SeqNum, null, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
        }

        public void ReadObject(string ContainerName, string Name, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {    
            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadObject(Strm, null, Params, ref Handler);
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }

        }

        public void ReadObject(string ContainerName, string Name, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {    
            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadObject(Strm, null, Params, ref Handler);
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }

        }

        public void ReadObject(TElWinAzureDataStorageObject Obj, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadObject(Strm, Obj, Params, ref Handler);
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadObject(TElWinAzureDataStorageObject Obj, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadObject(Strm, Obj, Params, ref Handler);
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage;
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadObject(string ContainerName, string Name, string SharedAccessSignature, Stream Strm)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadObject(ContainerName, Name, SharedAccessSignature, Strm, 
                TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", -1, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
        }

        public void ReadObject(string ContainerName, string Name, string SharedAccessSignature, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadObject(ContainerName, Name, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum, null, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
        }

        public void ReadObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadObject(Obj, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
        }

        public void ReadObject(string ContainerName, string Name, string SharedAccessSignature, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {    
            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadObject(Strm, null, Params, ref Handler);
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }

        }

        public void ReadObject(string ContainerName, string Name, string SharedAccessSignature, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {    
            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadObject(Strm, null, Params, ref Handler);
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadObject(Strm, Obj, Params, ref Handler);
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, Stream Strm, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadObject(Strm, Obj, Params, ref Handler);
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage;
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadBlock(string ContainerName, string Name, Stream Strm, long Offset, long Size, ref long Read)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadBlock(ContainerName, Name, Strm, Offset, Size, ref Read, 
                TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", -1, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
        }

        public void ReadBlock(string ContainerName, string Name, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadBlock(ContainerName, Name, Strm, Offset, Size, ref Read, 
                Condition, DateTime, ETag, SeqNum, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag); 
        }

        public void ReadBlock(TElWinAzureDataStorageObject Obj, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadBlock(Obj.ContainerName, Obj.Name, Strm, Offset, Size, ref Read, 
                Condition, DateTime, ETag, SeqNum, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag); 
        }

        public void ReadBlock(string ContainerName, string Name, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum,
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {    

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadBlock(Offset, Size, Strm, ref Read, null, Params, ref Handler); 
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadBlock(string ContainerName, string Name, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {    

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadBlock(Offset, Size, Strm, ref Read, null, Params, ref Handler); 
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }

        }

        public void ReadBlock(TElWinAzureDataStorageObject Obj, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadBlock(Offset, Size, Strm, ref Read, Obj, Params, ref Handler); 
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadBlock(TElWinAzureDataStorageObject Obj, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadBlock(Offset, Size, Strm, ref Read, Obj, Params, ref Handler); 
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }

        }

        public void ReadBlock(string ContainerName, string Name, string SharedAccessSignature, Stream Strm, long Offset, long Size, ref long Read)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadBlock(ContainerName, Name, SharedAccessSignature, Strm, Offset, Size, ref Read, 
                TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", -1, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
        }

        public void ReadBlock(string ContainerName, string Name, string SharedAccessSignature, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadBlock(ContainerName, Name, SharedAccessSignature, Strm, Offset, Size, ref Read, 
                Condition, DateTime, ETag, SeqNum, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag); 
        }

        public void ReadBlock(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, Stream Strm, long Offset, long Size, ref long Read, 
            TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum)
        {
            string ObjContentType = null;
            string ObjContentEncoding = null; 
            string ObjContentLanguage = null; 
            string ObjETag = null;
            ReadBlock(Obj, SharedAccessSignature, Strm, Offset, Size, ref Read, 
                Condition, DateTime, ETag, SeqNum, 
                null, null, 
                ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag); 
        }

        public void ReadBlock(string ContainerName, string Name, string SharedAccessSignature, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum,
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {    

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadBlock(Offset, Size, Strm, ref Read, null, Params, ref Handler); 
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadBlock(string ContainerName, string Name, string SharedAccessSignature, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {    

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(ContainerName, Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler = null;
                DSReadBlock(Offset, Size, Strm, ref Read, null, Params, ref Handler); 
                if (Handler != null)
                {
                    object HandlerToFree = Handler;
                    SBUtils.__Global.FreeAndNil(ref HandlerToFree);
                    Handler = (TElCustomDataStorageSecurityHandler)HandlerToFree;
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadBlock(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadBlock(Offset, Size, Strm, ref Read, Obj, Params, ref Handler); 
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }

        public void ReadBlock(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, long SeqNum, 
            TElStringList Metadata, TElStringList Headers, 
            ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
        {

            TElWinAzureObjectReadParams Params = 
                new TElWinAzureObjectReadParams(Obj.ContainerName, Obj.Name, SharedAccessSignature, Condition, DateTime, ETag, SeqNum, Headers, Metadata); 
            try
            {

                TElCustomDataStorageSecurityHandler Handler;
                if (Obj.FHandler != null)
                    Handler = Obj.FHandler; 
                else
                    Handler = null;

                DSReadBlock(Offset, Size, Strm, ref Read, Obj, Params, ref Handler); 
                if ((Handler != null) && (Handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        object OldHandler = Obj.FHandler;
                        SBUtils.__Global.FreeAndNil(ref OldHandler);
                        Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
                    }
                    Obj.FHandler = Handler; 
                }

                ObjContentType = Params.ObjContentType;
                ObjContentEncoding = Params.ObjContentEncoding; 
                ObjContentLanguage = Params.ObjContentLanguage; 
                ObjContentMD5 = Params.ObjContentMD5;
                ObjETag = Params.ObjETag;
            }
            finally
            {
                object ParamsToFree = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsToFree);
                Params = (TElWinAzureObjectReadParams)ParamsToFree;
            }
        }
    }
}
