/*
 * Gives a view pager one fragment per page description. Each fragment is created lazily by
 * reflection from its stored type, and that same instance is returned on every later request. Page
 * titles come from the same descriptions.
 */
using Android.Support.V4.App;
using Java.Lang;
using System;
using BelroVex.UI.Structs;
using System.Collections.Generic;
using BelroVex.Common.Android;

namespace BelroVex.UI.Adapters
{
    public class FixedPagerAdapter : FragmentPagerAdapter
    {
        private IList<FragmentAdapterPage> _fragmentPages;
        /// <summary>
        /// One slot per page, sized from the list at construction. A null slot means that page's
        /// fragment has not been created yet.
        /// </summary>
        private Fragment[] _cachedFragments;

        public FixedPagerAdapter(IList<FragmentAdapterPage> fragmentTypes, FragmentManager fm) : base(fm)
        {
            _fragmentPages = fragmentTypes;
            _cachedFragments = new Fragment[fragmentTypes.Count];
        }

        public override int Count { get { return _fragmentPages.Count; } }

        public override Fragment GetItem(int position)
        {
            if (_cachedFragments[position] == null)
            {
                // The type needs a public parameterless constructor. A type that is not a Fragment
                // leaves null in the slot.
                _cachedFragments[position] = Activator.CreateInstance(_fragmentPages[position].FragmentType) as Fragment;
            }
            Assert.NotNull(_cachedFragments[position]);
            return _cachedFragments[position];
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            // The title string is wrapped in a Java string because the pager expects an
            // ICharSequence.
            return new Java.Lang.String(_fragmentPages[position].PageTitle);
        }
    }
}
