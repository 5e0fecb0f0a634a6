// Stand-in for Manticore Search's HTTP API: /sql answers create table and select (and-ed comparisons, order by, limit), /bulk takes inserts; tables live in memory.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

// Serves Manticore-shaped replies from in-memory tables: /sql parses create table and select with
// regular expressions under a lock on the shared table dictionary and filters rows through
// Matches, while /bulk appends newline-separated insert documents and numbers them from a shared
// counter when they carry no id.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
var tables = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
long nextId = 1;

JsonArray Reply(string error, JsonArray data = null) =>
    [new JsonObject { ["data"] = data ?? [], ["total"] = data?.Count ?? 0, ["error"] = error, ["warning"] = "" }];

app.MapPost("/sql", async (HttpRequest request) =>
{
    var sql = (await new StreamReader(request.Body).ReadToEndAsync()).Trim().TrimEnd(';');
    if (sql.StartsWith("query=")) sql = Uri.UnescapeDataString(sql[6..].Replace('+', ' '));
    lock (tables)
    {
        var create = Regex.Match(sql, @"^create\s+table\s+(if\s+not\s+exists\s+)?(\w+)", RegexOptions.IgnoreCase);
        if (create.Success)
        {
            if (tables.ContainsKey(create.Groups[2].Value))
                return create.Groups[1].Success ? Reply("") : Reply($"table '{create.Groups[2].Value}': already exists");
            tables[create.Groups[2].Value] = [];
            return Reply("");
        }

        var select = Regex.Match(sql,
            @"^select\s+\*\s+from\s+(\w+)(?:\s+where\s+(.+?))?(?:\s+order\s+by\s+(\w+)\s*(asc|desc)?)?(?:\s+limit\s+(\d+))?$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // Manticore itself runs many more statements (show tables, insert and delete among them),
        // but this stub answers everything except create table and select * with an error reply.
        if (!select.Success) return Reply("stand-in: unsupported statement: " + sql);
        if (!tables.TryGetValue(select.Groups[1].Value, out var rows)) return Reply($"unknown local table '{select.Groups[1].Value}'");
        var where = select.Groups[2].Value;
        if (Regex.IsMatch(where, @"\bor\b", RegexOptions.IgnoreCase)) return Reply("stand-in: only 'and' conditions are supported");
        var conditions = Regex.Matches(where, @"([\w.]+)\s*(>=|<=|!=|=|>|<)\s*('(?:[^'\\]|\\.)*'|-?\d+)")
            .Select(m => (Path: m.Groups[1].Value, Op: m.Groups[2].Value, Value: m.Groups[3].Value)).ToList();
        IEnumerable<JsonObject> found = rows.Where(row => conditions.All(c => Matches(row, c.Path, c.Op, c.Value)));
        if (select.Groups[3].Success)
        {
            var column = select.Groups[3].Value;
            found = select.Groups[4].Value.Equals("desc", StringComparison.OrdinalIgnoreCase)
                ? found.OrderByDescending(r => r[column]?.GetValue<long>())
                : found.OrderBy(r => r[column]?.GetValue<long>());
        }
        // Manticore's default limit is 20.
        var limit = select.Groups[5].Success ? int.Parse(select.Groups[5].Value) : 20;
        var data = new JsonArray();
        foreach (var row in found.Take(limit))
        {
            var copy = (JsonObject)row.DeepClone();
            // JSON attributes come back as JSON text.
            if (copy["properties"] is JsonNode properties) copy["properties"] = properties.ToJsonString();
            data.Add(copy);
        }
        return Reply("", data);
    }
});

app.MapPost("/bulk", async (HttpRequest request) =>
{
    var lines = (await new StreamReader(request.Body).ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
    var items = new JsonArray();
    var error = "";
    lock (tables)
    {
        foreach (var line in lines)
        {
            var insert = JsonNode.Parse(line)?["insert"];
            var table = (string)(insert?["table"] ?? insert?["index"]);
            if (table is null || !tables.TryGetValue(table, out var rows))
            {
                error = $"table '{table}' absent, or does not support INSERT";
                break;
            }
            var doc = (JsonObject)insert["doc"]!.DeepClone();
            doc["id"] = (long?)insert["id"] ?? nextId++;
            rows.Add(doc);
            items.Add(new JsonObject { ["bulk"] = new JsonObject { ["table"] = table, ["_id"] = (long)doc["id"], ["created"] = 1, ["status"] = 201 } });
        }
    }
    return new JsonObject { ["items"] = items, ["current_line"] = lines.Length, ["skipped_lines"] = 0, ["errors"] = error != "", ["error"] = error };
});

app.Run();

static bool Matches(JsonObject row, string path, string op, string literal)
{
    JsonNode node = row;
    foreach (var part in path.Split('.'))
        node = node is JsonObject obj ? obj[part] : null;
    int comparison;
    if (literal.StartsWith('\''))
    {
        var text = Regex.Replace(literal[1..^1], @"\\(.)", "$1");
        if (node is null) return false;
        comparison = string.CompareOrdinal(node.ToString(), text);
    }
    else
    {
        if (node is null || !double.TryParse(node.ToString(), out var number)) return false;
        comparison = number.CompareTo(double.Parse(literal));
    }
    return op switch
    {
        "=" => comparison == 0, "!=" => comparison != 0, ">" => comparison > 0,
        "<" => comparison < 0, ">=" => comparison >= 0, _ => comparison <= 0
    };
}
