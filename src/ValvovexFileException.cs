/*
 * Exception type with the three usual constructors: empty, message, and message with inner
 * exception.
 */
using System;

public class ValvovexFileException : Exception
{
    public ValvovexFileException() { }
    public ValvovexFileException(string message) : base(message) { }
    public ValvovexFileException(string message, Exception inner) : base(message, inner) { }
}
