/*
 * Requests implementing this expose the Type of their callback argument.
 */
using System;

namespace Calvalin.BelroVex.Common.Requests
{
    public interface IRequestWithCallback
    {
        Type ArgumentType { get; }
    }
}
