// Stand-in for the LitJson fork bundled with the OUYA ODK (OuyaSDK_LitJson): hands on to the LitJson package.
using System.Reflection;
using LitJson;

namespace OuyaSDK_LitJson {
	public static class JsonMapper {
		public static string ToJson(object obj) {
			return LitJson.JsonMapper.ToJson(obj);
		}

		/// LitJson writes public constants (the commands' COMMAND_NAME) but cannot set them back, so their keys are dropped first.
		public static T ToObject<T>(string json) {
			JsonData data = LitJson.JsonMapper.ToObject(json);
			if (data != null && data.IsObject) {
				foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)) {
					if ((f.IsLiteral || f.IsInitOnly) && data.ContainsKey(f.Name)) {
						data.Remove(f.Name);
					}
				}
			}
			return LitJson.JsonMapper.ToObject<T>(data == null ? json : data.ToJson());
		}
	}
}
