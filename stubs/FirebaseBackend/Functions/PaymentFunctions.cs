// Stands in for the project's Cloud Functions: card payments, as a billing stand-in that never takes money.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

/// <summary>
/// Creates payment intents on the group's connected account and the pending order they pay for. No card is
/// ever charged here, so nothing marks a fee or an order paid: that stays for a payment provider's webhook,
/// which this machine does not have (a test may write isPaid or PAID itself).
/// </summary>
public static class PaymentFunctions
{
    public static void Map(FunctionTable table)
    {
        table.Add("createPaymentIntent", CreatePaymentIntentAsync);
        table.Add("createOrderPaymentIntent", CreateOrderPaymentIntentAsync);
    }

    /// <summary>An unpaid membership fee of the caller (or their ward): an intent for its amount.</summary>
    private static async Task<object?> CreatePaymentIntentAsync(CallContext context, JsonElement data)
    {
        var groupId = data.String("groupId");
        await context.RequireMemberAsync(groupId);
        var fee = await context.RequireAsync<MembershipFee>(
            $"groups/{groupId}/membershipFees/{data.String("membershipFeeId")}", "Kontingentet findes ikke.");
        var payer = await context.GetAsync<Member>($"groups/{groupId}/members/{fee.MemberId}");
        if (fee.MemberId != context.Uid && (payer is null || !context.ActsFor(payer)))
        {
            throw CallableException.Denied("betale dette kontingent");
        }
        if (fee.IsPaid)
        {
            throw CallableException.Precondition("Kontingentet er allerede betalt.");
        }
        if (fee.Amount <= 0)
        {
            throw CallableException.Precondition("Kontingentet har intet beløb at betale.");
        }
        var (clientSecret, account) = Intent(groupId);
        return new { clientSecret, connectedAccountId = account };
    }

    /// <summary>
    /// Checkout of active products in a group whose plan includes the shop: creates
    /// groups/{g}/orders/{id} as PENDING/PROCESSING with the products' current names and prices.
    /// </summary>
    private static async Task<object?> CreateOrderPaymentIntentAsync(CallContext context, JsonElement data)
    {
        var groupId = data.String("groupId");
        var buyer = await context.RequireMemberAsync(groupId);
        var group = await context.RequireAsync<Group>($"groups/{groupId}", "Gruppen findes ikke.");
        if (!group.AllowsShop)
        {
            throw CallableException.Precondition("Foreningens abonnement omfatter ikke butikken.");
        }
        if (data.Field("items") is not { ValueKind: JsonValueKind.Array } lines || lines.GetArrayLength() == 0)
        {
            throw CallableException.Invalid("Kurven er tom.");
        }

        var items = new List<OrderItem>();
        foreach (var line in lines.EnumerateArray())
        {
            var quantity = line.Long("quantity");
            var product = await context.GetAsync<ShopProduct>($"groups/{groupId}/products/{line.String("productId")}");
            if (product is not { Active: true })
            {
                throw CallableException.Precondition("En af varerne findes ikke længere i butikken.");
            }
            if (quantity < 1)
            {
                throw CallableException.Invalid("Antallet skal være mindst 1.");
            }
            items.Add(new OrderItem
            {
                Id = Guid.NewGuid().ToString("N"), ProductId = product.Id, ProductName = product.Name,
                UnitPrice = product.Price, Quantity = (int)quantity,
            });
        }

        var order = new Order
        {
            GroupId = groupId,
            UserId = context.Uid,
            BuyerName = buyer.Name.Length > 0 ? buyer.Name : context.Name ?? string.Empty,
            Items = items,
            TotalAmount = items.Sum(item => item.UnitPrice * item.Quantity),
            PaymentStatus = OrderPaymentStatus.PENDING,
            FulfillmentStatus = OrderFulfillmentStatus.PROCESSING,
            CreatedAt = CallContext.Now,
        };
        var document = await context.Db.Collection($"groups/{groupId}/orders").AddAsync(order);
        if (data.OptionalString("shippingAddress") is { } address)
        {
            await document.UpdateAsync("shippingAddress", address);
        }
        var (clientSecret, account) = Intent(groupId);
        return new { orderId = document.Id, clientSecret, connectedAccountId = account };
    }

    /// <summary>
    /// A new intent's client secret, as a direct charge on the group's connected account; the account id is
    /// derived from the group id, so it is the same on every call for one group.
    /// </summary>
    private static (string ClientSecret, string ConnectedAccountId) Intent(string groupId)
    {
        var intentId = $"pi_{RandomNumberGenerator.GetHexString(24, lowercase: true)}";
        var account = $"acct_{Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(groupId)))[..16]}";
        return ($"{intentId}_secret_{RandomNumberGenerator.GetHexString(24, lowercase: true)}", account);
    }
}
