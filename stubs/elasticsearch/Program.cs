// Stand-in for the Elasticsearch 7.x REST API: GET / product check, _doc/_create/_bulk indexing and _search with bool/range/match/term queries, sort and size; documents live in memory.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
var indices = new Dictionary<string, Dictionary<string, JsonObject>>();

app.Use((context, next) =>
{
    context.Response.Headers["X-Elastic-Product"] = "Elasticsearch";
    return next();
});

app.MapMethods("/", ["GET", "HEAD"], () => new JsonObject
{
    ["name"] = "stand-in", ["cluster_name"] = "stand-in", ["cluster_uuid"] = "stand-in",
    ["version"] = new JsonObject
    {
        ["number"] = "7.17.5", ["build_flavor"] = "default", ["build_type"] = "tar", ["lucene_version"] = "8.11.1",
        ["minimum_wire_compatibility_version"] = "6.8.0", ["minimum_index_compatibility_version"] = "6.0.0-beta1"
    },
    ["tagline"] = "You Know, for Search"
});

JsonObject Index(string index, string id, JsonObject source)
{
    lock (indices)
    {
        if (!indices.TryGetValue(index, out var docs)) indices[index] = docs = [];
        id ??= Guid.NewGuid().ToString("N");
        var result = docs.ContainsKey(id) ? "updated" : "created";
        docs[id] = source;
        // _version stays 1 on every write, while Elasticsearch raises it each time a document is
        // overwritten.
        return new JsonObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_version"] = 1, ["result"] = result,
            ["status"] = result == "created" ? 201 : 200, ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 } };
    }
}

async Task<JsonObject> ReadObject(HttpRequest request) => JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;

// _create of an id that already exists overwrites the document here and still answers 201, while
// Elasticsearch refuses it with a 409 conflict.
app.MapMethods("/{index}/{op:regex(^(_doc|_create)$)}/{id?}", ["PUT", "POST"], async (string index, string id, HttpRequest request) =>
    Results.Json(Index(index, id, await ReadObject(request)), statusCode: 201));

async Task<JsonObject> Bulk(string index, HttpRequest request)
{
    var lines = (await new StreamReader(request.Body).ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
    var items = new JsonArray();
    // Each action line is read as paired with a source line and indexed, unlike Elasticsearch,
    // where a delete action has no source line.
    for (var i = 0; i + 1 < lines.Length; i += 2)
    {
        var action = JsonNode.Parse(lines[i])!.AsObject().First();
        var meta = action.Value!;
        items.Add(new JsonObject { [action.Key] = Index((string)meta["_index"] ?? index, (string)meta["_id"], JsonNode.Parse(lines[i + 1])!.AsObject()) });
    }
    // errors is always false here, whereas Elasticsearch reports each failed item.
    return new JsonObject { ["took"] = 1, ["errors"] = false, ["items"] = items };
}

app.MapPost("/_bulk", (HttpRequest request) => Bulk(null, request));
app.MapPost("/{index}/_bulk", (string index, HttpRequest request) => Bulk(index, request));

app.MapMethods("/{index}/_search", ["GET", "POST"], async (string index, HttpRequest request) =>
{
    var body = request.ContentLength > 0 || request.Headers.ContainsKey("Transfer-Encoding") ? await ReadObject(request) : null;
    List<(string Index, string Id, JsonObject Source)> docs;
    lock (indices)
    {
        var patterns = index.Split(',').Select(p => new Regex("^" + Regex.Escape(p).Replace("\\*", ".*") + "$")).ToList();
        if (!index.Contains('*') && !indices.ContainsKey(index))
            return Results.Json(new JsonObject { ["error"] = new JsonObject { ["type"] = "index_not_found_exception", ["reason"] = "no such index [" + index + "]" }, ["status"] = 404 }, statusCode: 404);
        docs = indices.Where(i => patterns.Any(p => p.IsMatch(i.Key)))
            .SelectMany(i => i.Value.Select(d => (i.Key, d.Key, (JsonObject)d.Value.DeepClone()))).ToList();
    }
    IEnumerable<(string Index, string Id, JsonObject Source)> hits = docs.Where(d => Matches(d.Source, body?["query"]));
    var sortField = body?["sort"] is JsonArray sort && sort.Count > 0
        ? sort[0] is JsonObject s ? s.First().Key : (string)sort[0] : null;
    if (sortField is not null)
    {
        var descending = (string)body!["sort"]![0]![sortField]?["order"] == "desc";
        hits = descending ? hits.OrderByDescending(d => Value(d.Source, sortField), Comparer<JsonNode>.Create(Compare))
                          : hits.OrderBy(d => Value(d.Source, sortField), Comparer<JsonNode>.Create(Compare));
    }
    var list = hits.ToList();
    var result = new JsonArray();
    foreach (var hit in list.Take((int?)body?["size"] ?? 10))
        result.Add(new JsonObject { ["_index"] = hit.Index, ["_type"] = "_doc", ["_id"] = hit.Id, ["_score"] = null, ["_source"] = hit.Source });
    // The total is always the exact count with relation eq, whereas Elasticsearch by default stops
    // counting at 10,000 and then answers gte.
    return Results.Json(new JsonObject
    {
        ["took"] = 1, ["timed_out"] = false,
        ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
        ["hits"] = new JsonObject { ["total"] = new JsonObject { ["value"] = list.Count, ["relation"] = "eq" }, ["max_score"] = null, ["hits"] = result }
    });
});

app.Run();

static JsonNode Value(JsonObject source, string path)
{
    if (source.TryGetPropertyValue(path, out var direct)) return direct;
    JsonNode node = source;
    foreach (var part in path.Split('.'))
        node = node is JsonObject obj ? obj[part] : null;
    return node;
}

// Dates compare as instants (no zone means UTC), numbers as numbers, the rest as text.
static int Compare(JsonNode a, JsonNode b)
{
    if (a is null || b is null) return (a is null ? 0 : 1) - (b is null ? 0 : 1);
    string x = a.ToString(), y = b.ToString();
    const DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
    if (double.TryParse(x, CultureInfo.InvariantCulture, out var dx) && double.TryParse(y, CultureInfo.InvariantCulture, out var dy)) return dx.CompareTo(dy);
    if (DateTimeOffset.TryParse(x, CultureInfo.InvariantCulture, styles, out var tx) && DateTimeOffset.TryParse(y, CultureInfo.InvariantCulture, styles, out var ty)) return tx.CompareTo(ty);
    return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
}

static bool Matches(JsonObject source, JsonNode query)
{
    if (query is not JsonObject q || q.Count == 0) return true;
    var (kind, spec) = q.First();
    switch (kind)
    {
        case "match_all": return true;
        case "bool":
            bool All(string clause) => spec![clause] switch
            {
                JsonArray list => list.All(c => Matches(source, c)), JsonObject one => Matches(source, one), _ => true
            };
            var should = spec!["should"] as JsonArray;
            return All("must") && All("filter") && (should is null || should.Count == 0 || should.Any(c => Matches(source, c)))
                   && !(spec["must_not"] is JsonArray not && not.Any(c => Matches(source, c)));
        case "range":
            var (field, bounds) = spec!.AsObject().First();
            var value = Value(source, field);
            if (value is null) return false;
            return bounds!.AsObject().All(b => b.Key switch
            {
                "gte" => Compare(value, b.Value) >= 0, "gt" => Compare(value, b.Value) > 0,
                "lte" => Compare(value, b.Value) <= 0, "lt" => Compare(value, b.Value) < 0, _ => true
            });
        // match here is plain equality (text ignoring case), while Elasticsearch analyses the text
        // and matches on its terms.
        case "match" or "term" or "match_phrase":
            var (matchField, condition) = spec!.AsObject().First();
            var expected = condition is JsonObject c ? c["query"] ?? c["value"] : condition;
            return Value(source, matchField) is JsonNode actual && Compare(actual, expected) == 0;
        default:
            throw new BadHttpRequestException("stand-in: unsupported query " + kind);
    }
}
