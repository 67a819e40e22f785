/*
 * Attribute that tags a method with a command type and optional command text. The command itself
 * is run elsewhere.
 */
using System;
using System.Data;

namespace cl
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SqlCommandMethodAttribute : Attribute
    {
        private string _commandText;
        private CommandType _commandType;

        /// <summary>
        /// Chains to the two-argument constructor with null text, which CommandText then reports as
        /// an empty string.
        /// </summary>
        public SqlCommandMethodAttribute(CommandType commandType)
            : this(commandType, null)
        {
            
        }

        public SqlCommandMethodAttribute(CommandType commandType, string commandText)
        {
            _commandText = commandText;            
            _commandType = commandType;
        }

        /// <summary>
        /// Never returns null: text that was never set, or was set to null, reads back as
        /// string.Empty.
        /// </summary>
        public string CommandText
        {
            get
            {
                if (_commandText != null) return _commandText;
                return string.Empty;
            }
            set
            {
                _commandText = value;
            }
        }

        public CommandType CommandType
        {
            get
            {
                return _commandType;
            }
            set
            {
                _commandType = value;
            }
        }
    }
}
