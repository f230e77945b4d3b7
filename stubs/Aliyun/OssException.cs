// Stand-in for the Aliyun OSS SDK (Aliyun.OSS.Common): the exception OssClient throws when the
// service refuses a request.
using System;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message) : base(message)
        {
        }
    }
}
