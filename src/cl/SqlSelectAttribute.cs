/*
 * Marks a property that SqlSelectFromDB should read or skip; false means its column is left
 * unread.
 */
using System;

namespace cl
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SqlSelectAttribute : Attribute
    {
        bool _select = true;
        public SqlSelectAttribute(bool select)
        {

            _select = select;
        }

        public bool Select
        {
            get
            {
                return _select;
            }
        }
    }
}
