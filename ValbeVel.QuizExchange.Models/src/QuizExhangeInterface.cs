/*
 * k parses a fixed GUID literal and returns it in the default hyphenated string form.
 */
using System;

namespace ValbeVel.QuizExchange.Models
{
    public class QuizExhangeInterface
    {
        public static string k()
        {
            return System.Guid.Parse("00000000-0000-0000-0000-000000000000").ToString();
        }
    }
}
