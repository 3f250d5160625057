/*
 * Contract for data objects that can render themselves as a single string for logging.
 */
using System;

namespace KnowSEnsor.REST.DataObjects
{
    public interface IData
    {
        String toLogString();        
	}
}
