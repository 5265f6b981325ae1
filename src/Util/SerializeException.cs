/*
 * Exception that Deserializer throws when an array count is negative.
 */
using System;

namespace Util
{
    public class SerializeException : Exception
    {
        public SerializeException()
        {
        }
        public SerializeException(string msg)
            : base(msg)
        {

        }
    }
}
