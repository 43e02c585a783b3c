/*
 * Describes one pager page: the fragment type to create, its tab title and a menu id.
 */
using System;
using Android.Support.V4.App;

namespace BelroVex.UI.Structs
{
    public struct FragmentAdapterPage
    {
        /// <summary>
        /// Must be a Fragment subclass with a public parameterless constructor, since
        /// FixedPagerAdapter creates it with Activator.
        /// </summary>
        public readonly Type FragmentType;
        public readonly string PageTitle;
        public readonly int MenuId;

        public FragmentAdapterPage(Type type, string title, int MenuId)
        {
            this.MenuId = MenuId;
            FragmentType = type;
            PageTitle = title;
        }
    }
} 
