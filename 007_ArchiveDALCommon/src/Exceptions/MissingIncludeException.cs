using System;

namespace Archive.DAL.Common.Exceptions;

/// <summary>
/// Represents an exception that occurs when trying to convert an entity to a domain object
/// with missing information due to missing "include" statements in an SQL "select" query.
/// </summary>
public class MissingIncludeException : Exception
{
    /// <summary>
    /// Default constructor.
    /// </summary>
    public MissingIncludeException()
    {
    }

    /// <summary>
    /// Constructor accepting the message.
    /// </summary>
    /// <param name="message">The message explaining the issue.</param>
    public MissingIncludeException(string message) : base(message)
    {
    }

    /// <summary>
    /// Constructor accepting the message and the original exception.
    /// </summary>
    /// <param name="message">The message explaining the issue.</param>
    /// <param name="inner">The original exception which lead to this one.</param>
    public MissingIncludeException(string message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// Generates the message for this exception.
    /// </summary>
    /// <param name="className">The name of the class on which the could not convert actions ware performed.</param>
    /// <param name="missingPropertyName">Name of the property of the class that is missing.</param>
    /// <returns>The "From" exception for the given arguments.</returns>
    public static MissingIncludeException From(string className, string missingPropertyName) =>
        new MissingIncludeException(
            $"Not enough information in {className} for conversion to domain object. " +
            $"Missing property {missingPropertyName}.");
}
