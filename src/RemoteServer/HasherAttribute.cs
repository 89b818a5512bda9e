using System;

namespace RemoteServer
{
    /// <summary>
    /// Indicates that something should use OS hashing
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class HasherAttribute : Attribute
    {
        /// <summary>
        /// It is limited to one use per property or field.
        /// </summary>
        public HasherAttribute()
        {
        }
    }

    /// <summary>
    /// Indicates that something should be ignored when hashing
    /// </summary>
    public class HasherIgnoreAttribute : HasherAttribute
    {
        /// <summary>
        /// It is a subclass, so any check for HasherAttribute also finds this attribute unless the
        /// code tests for the subtype first.
        /// </summary>
        public HasherIgnoreAttribute()
        {
        }
    }
}
