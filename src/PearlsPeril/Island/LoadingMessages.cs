/*
 * Supplies localized loading messages in a repeating cycle. After injection, Init gathers every
 * localized text whose key matches the pattern and wraps them in a cyclic iterator, which it
 * resets using the injected random source. NextMessage then returns successive texts. Subclasses
 * choose the pattern, either through the constructor or by assigning it before the base Init runs.
 */
using Shared.Scripts.DataStructures;
using System;
using MinMVCInject = Alsanor.MinMVC.InjectAttribute;
using MinMVCPostInjection = Alsanor.MinMVC.PostInjectionAttribute;

namespace PearlsPeril.Island
{
    public abstract class LoadingMessages
    {
        [MinMVCInject]
        public Localization.ILocalizationService localizationService;
        [MinMVCInject]
        public Shared.IRandom random;

        private CyclicStringIterator cyclicStringIterator;
        protected string pattern;


        protected LoadingMessages()
        {
        }

        protected LoadingMessages(string pattern)
        {
            this.pattern = pattern;
        }

        /// <summary>
        /// Runs after injection because it needs both the localization service and the random
        /// source, and it reads pattern, so pattern must already be set.
        /// </summary>
        [MinMVCPostInjection]
        public virtual void Init()
        {
            cyclicStringIterator = LoadTipsForPattern(pattern);
        }

        private CyclicStringIterator LoadTipsForPattern(string pattern)
        {
            var localizationTexts = localizationService.FindTextsForKeyPattern(pattern).ToArray();

            var cyclicStringIterator = new CyclicStringIterator(localizationTexts);
            cyclicStringIterator.ResetWithRand(random);

            return cyclicStringIterator;
        }

        private bool HasNextMessage()
        {
            return cyclicStringIterator.HasNext();
        }

        public string NextMessage()
        {
            // When the iterator reports no next text, the pattern is logged as a warning and an
            // empty string is returned instead of an exception being thrown.
            if (!HasNextMessage())
            {
                Alsanor.Services.ErrorAnalytics.Log.Warning(new LoadingMessageException(), pattern);
                return string.Empty;
            }

            return cyclicStringIterator.Next();
        }

        public class LoadingMessageException : Exception
        {
            public LoadingMessageException(){}
        }
    }
}
