// Stand-in for Telerik's Kendo.Mvc (server side of the Kendo UI grid/tree data sources), written from
// the console's callers: the request a grid posts (page, page size, sort, group), its model binder,
// the result shapes the client script reads, and the grouping and tree helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace Kendo.Mvc
{
    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class GroupDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }
}

namespace Kendo.Mvc.Infrastructure
{
    /// <summary>One level of a grouped grid: Items holds rows, or groups when HasSubgroups.</summary>
    public class AggregateFunctionsGroup
    {
        public object Key { get; set; }
        public string Member { get; set; }
        public bool HasSubgroups { get; set; }
        public IEnumerable Items { get; set; }
        public object Aggregates { get; set; } = new Dictionary<string, object>();
    }
}

namespace Kendo.Mvc.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>"o => o.Station.Name" gives "Station.Name".</summary>
        public static string MemberWithoutInstance(this LambdaExpression expression)
        {
            var names = new List<string>();
            Expression body = expression.Body is UnaryExpression u ? u.Operand : expression.Body;
            for (var m = body as MemberExpression; m != null; m = m.Expression as MemberExpression)
                names.Insert(0, m.Member.Name);
            return string.Join(".", names);
        }
    }

    public static class QueryableExtensions
    {
        /// <summary>A flat list for a tree view: each row mapped, with whether it has children (by parent id).</summary>
        public static Kendo.Mvc.UI.DataSourceResult ToTreeDataSourceResult<TModel, T1, T2, TResult>(this IEnumerable<TModel> source,
            Kendo.Mvc.UI.DataSourceRequest request, Func<TModel, T1> idSelector, Func<TModel, T2> parentIdSelector, Func<TModel, TResult> selector)
        {
            var data = source.ToList();
            var parents = new HashSet<string>(data.Select(e => Convert.ToString(parentIdSelector(e))));
            var rows = data.Select(e => new Dictionary<string, object>
            {
                ["id"] = idSelector(e), ["parentId"] = parentIdSelector(e),
                ["hasChildren"] = parents.Contains(Convert.ToString(idSelector(e))), ["model"] = selector(e)
            }).ToList();
            return new Kendo.Mvc.UI.DataSourceResult { Data = rows, Total = rows.Count };
        }
    }
}

namespace Kendo.Mvc.UI
{
    using Kendo.Mvc;

    public interface IHierarchicalItem
    {
        bool Expanded { get; set; }
        bool HasChildren { get; set; }
        string Id { get; set; }
    }

    public class DataSourceRequest
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; }
        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();
        public IList<GroupDescriptor> Groups { get; set; } = new List<GroupDescriptor>();
    }

    /// <summary>What a grid data action answers: the rows (or groups) of the page and the row count (unless set, the rows in Data).</summary>
    public class DataSourceResult
    {
        private int? total;
        public IEnumerable Data { get; set; }
        public int Total { get { return total ?? Data?.Cast<object>().Count() ?? 0; } set { total = value; } }
        public object AggregateResults { get; set; }
        public object Errors { get; set; }
    }

    /// <summary>Binds a parameter from the grid's fields: page, pageSize, sort ("Name-asc~Age-desc"), group.</summary>
    public class DataSourceRequestAttribute : CustomModelBinderAttribute
    {
        public override IModelBinder GetBinder() => new DataSourceRequestModelBinder();
    }

    public class DataSourceRequestModelBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            string Value(string name) => bindingContext.ValueProvider.GetValue(name)?.AttemptedValue;
            var request = new DataSourceRequest();
            if (int.TryParse(Value("page"), out int page)) request.Page = page;
            if (int.TryParse(Value("pageSize"), out int size)) request.PageSize = size;
            foreach (var part in Descriptors(Value("sort")))
                request.Sorts.Add(new SortDescriptor { Member = part.Key, SortDirection = part.Value });
            foreach (var part in Descriptors(Value("group")))
                request.Groups.Add(new GroupDescriptor { Member = part.Key, SortDirection = part.Value });
            return request;
        }

        private static IEnumerable<KeyValuePair<string, ListSortDirection>> Descriptors(string text) =>
            (text ?? "").Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('-')).Select(p =>
                new KeyValuePair<string, ListSortDirection>(p[0], p.Length > 1 && p[1] == "desc" ? ListSortDirection.Descending : ListSortDirection.Ascending));
    }
}

namespace Kendo.Mvc.UI
{
    /// <summary>A node of a server-built tree view.</summary>
    public class TreeViewItem
    {
        public string Text { get; set; }
        public string Id { get; set; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
    }
}
