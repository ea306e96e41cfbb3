// Stand-in for VallaLio.Seed.NLayer.ExceptionHandling.BusinessRulesException of the maker's framework.
using System;

namespace VallaLio.Seed.NLayer.ExceptionHandling
{
    /// <summary>
    /// A business rule was broken.
    /// </summary>
    public class BusinessRulesException : Exception
    {
        public BusinessRulesException(string message) : base(message)
        {
        }
    }
}
