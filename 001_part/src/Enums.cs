/*
 * Two serializable enums, four item states and four markets, each numbered implicitly.
 */
using System;

[Serializable]public enum ItemState
{
    NotFound,
    Buyable,
    Buildable,
    Usable
};
[Serializable]public enum Market
{
    Shop,Blacksmith,Inventory,Wardrobe
};
