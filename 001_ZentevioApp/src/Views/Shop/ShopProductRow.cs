/*
 * Pairs a shop product with a manage flag and turns both into Visibility values for its manage
 * button and inactive badge.
 */
using Zentevio.Core.Models;
using Microsoft.UI.Xaml;

namespace Zentevio.App.Views.Shop;

public sealed record ShopProductRow(ShopProduct Product, bool CanManage)
{
    public Visibility ManageButtonVisibility => CanManage ? Visibility.Visible : Visibility.Collapsed;

    public Visibility InactiveBadgeVisibility => Product.Active ? Visibility.Collapsed : Visibility.Visible;
}
