/*
 * Lets any IVerifiable object register and run checks through the DataVerifier held in its
 * CheckerDictionary property. InitVerifier assigns a new verifier, which discards any checks
 * registered before.
 */
using System;

namespace BelroVex.UI
{
    public static class VerifierExtension
    {
        public static void SetUpChecker(this IVerifiable verifiableObject, Calvalin.BelroVex.ValueCheckers.BaseValueChecker<string> checker, Func<string> valueSelector, string errorMessage = null)
        {
            verifiableObject.CheckerDictionary.SetUpChecker(checker, valueSelector, errorMessage);
        }

        public static bool StateIsValid(this IVerifiable verifiableObject)
        {
            return verifiableObject.CheckerDictionary.StateIsValid();
        }

        public static void InitVerifier(this IVerifiable verifiableObject)
        {
            verifiableObject.CheckerDictionary = new DataVerifier();
        }
    }
}
