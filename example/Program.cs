// Example: a program's use of WebApiHttpClient. Arguments: base address, Email, Senha.
using evsaNor.ApiCommunication2;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class Item
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Gives the text printed for each Item, including each one that string.Join lists.
    /// </summary>
    public override string ToString() => $"Item {Id} {Name}";
}

public class Document
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public override string ToString() => $"Document {Id} {Title}";
}

public static class Example
{
    public static async Task Main(string[] args)
    {
        // The second argument is the prefix that GetFullAddress puts between the base address and
        // a path, as in base/api/items/1.
        var client = new WebApiHttpClient(args[0], "api");

        var token = await client.PostForm<LoginTokenContract>("token", new Dictionary<string, string> { { "Email", args[1] }, { "Senha", args[2] } });
        // A null token means the login was refused. F4FException may be null, as it is for a body
        // in neither error form, so it is read with ?.
        if (token == null)
        {
            Console.WriteLine($"login refused: {client.Error.ERROR_CODE}, {client.Error.F4FException?.Message}");
            return;
        }
        Console.WriteLine($"login: {token.token_type}, expires in {token.expires_in} s");

        Console.WriteLine($"POST: {await client.PostAsync<Item>("items", new Item { Id = 1, Name = "pen" })}");
        var document = new Document { Id = Guid.NewGuid(), Title = "report" };
        Console.WriteLine($"streamed POST: {await client.PostAsyncStreamed<Document>("documents", document)}");

        Console.WriteLine($"GET: {await client.GetAsync<Item>("items/1")}");
        Console.WriteLine($"GET list: {string.Join(", ", await client.GetAsync<List<Item>>("items"))}");

        document.Title = "final report";
        // The document's Guid Id goes as its own argument; the item below is sent without one.
        Console.WriteLine($"PUT with id: {await client.PutAsync("documents", document, document.Id)}");
        Console.WriteLine($"PUT: {await client.PutAsync("items", new Item { Id = 1, Name = "red pen" })}");

        await client.DeleteAsync<Item>("items", 1);
        // Error is null after a call that succeeded, so ?? prints "done".
        Console.WriteLine($"DELETE items/1: {client.Error?.ErrorMessage ?? "done"}");
        await client.DeleteAsync<Document>("documents", document.Id);
        Console.WriteLine($"DELETE documents/{document.Id}: {client.Error?.ErrorMessage ?? "done"}");

        // Item 1 was deleted above, so this GET fails and the failure is read from client.Error.
        await client.GetAsync<Item>("items/1");
        // The code is cast to int because codes that the enum does not name still arrive as
        // numbers.
        Console.WriteLine($"GET missing: {client.Error.ERROR_CODE}, code {(int)client.Error.F4FException.ErrorCode}, {client.Error.F4FException.Message}");

        client.Logout();
        // After Logout the next call is expected to throw UnauthorizedAccessException, so it is
        // caught here.
        try
        {
            await client.GetAsync<List<Item>>("items");
        }
        catch (UnauthorizedAccessException)
        {
            Console.WriteLine("after logout: UnauthorizedAccessException");
        }
    }
}
