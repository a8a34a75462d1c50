/*
 * Defines game error types that all derive from GameException, so catching GameException handles
 * every kind; each formats its message with string.Format before passing it up.
 */
using System;

namespace thrts.Game
{
    class GameException : Exception
    {
        public GameException(string message):base(message)
        {
        }

        /// <summary>
        /// Used only when arguments follow the format; a lone string binds to the plain
        /// constructor, so its braces are never formatted.
        /// </summary>
        public GameException(string format, params object[] arg)
            : base(string.Format(format, arg))
        { }
    }

    class LoadException : GameException
    {
        public LoadException(string message)
            : base(message)
        {
        }

        public LoadException(string format, params object[] arg)
            : base(string.Format(format, arg))
        { }

    }

    class NotFoundException : GameException
    {
        public NotFoundException(string message)
            : base(message)
        {
        }

        public NotFoundException(string format, params object[] arg)
            : base(string.Format(format, arg))
        { }
    }

    /// <summary>
    /// Inside thrts.Game this name resolves to this class, not System.InvalidOperationException.
    /// </summary>
    class InvalidOperationException : GameException
    {
        public InvalidOperationException(string message)
            : base(message)
        {
        }

        public InvalidOperationException(string format, params object[] arg)
            : base(string.Format(format, arg))
        { }
    }
}
