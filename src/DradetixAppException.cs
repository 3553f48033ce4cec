/*
 * Exception carrying an HTTP status code along with its message and inner exception; the
 * parameterless constructor leaves HttpStatus at the enum default.
 */
using Nancy;
using System;

public class DradetixAppException : Exception
{
    public HttpStatusCode HttpStatus { get; private set; }

    public DradetixAppException()
    {

    }

    public DradetixAppException(HttpStatusCode httpStatus, string message) : base(message)
    {
        this.HttpStatus = httpStatus;
    }

    public DradetixAppException(HttpStatusCode httpStatus, string message, Exception inner) : base(message, inner)
    {
        this.HttpStatus = httpStatus;
    }
}
