// Stand-in for the host's JsonLogic filter utilities (Evritra.VantageService.Utilities.Jsonlogic):
// rules are evaluated by the JsonLogic.Net package against the device facts of a data provider.
using System.Collections.Generic;
using JsonLogic.Net;
using Newtonsoft.Json.Linq;
using Evritra.VantageService.Utilities.Jsonlogic.Model;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
	public class LogicProcessor
	{
		private readonly JsonLogicEvaluator _evaluator = new JsonLogicEvaluator(EvaluateOperators.Default);

		/// <summary>
		/// The provider's public properties are the variables the rule can read.
		/// </summary>
		public object Evaluate(JToken rule, IEvritraFilterDataProvidor data)
		{
			return _evaluator.Apply(rule, data == null ? null : JObject.FromObject(data));
		}
	}

	public static class LogicExtensions
	{
		public static bool IsTruthy(this object value)
		{
			return JsonLogic.Net.ObjectExtensions.IsTruthy(value);
		}
	}
}

namespace Evritra.VantageService.Utilities.Jsonlogic.Model
{
	/// <summary>
	/// A source of device facts for filters.
	/// </summary>
	public interface IEvritraFilterDataProvidor
	{
	}

	/// <summary>
	/// The base data source; the service's own source adds its facts as properties.
	/// </summary>
	public class DefaultFilterData : IEvritraFilterDataProvidor
	{
	}
}
