/*
 * A list of strings under its own type name; duplicates are not prevented.
 */
using System.Collections.Generic;

namespace RALVETO.DailyIntegration
{
    public class Set : List<string>
    {

    }
}
