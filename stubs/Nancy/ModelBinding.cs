// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        /// <summary>
        /// Builds a T from the request: the JSON body (object or array; names ignore case), then form,
        /// query and route values of the same name (ignoring case) laid over its properties and fields.
        /// An empty body gives a default-constructed T.
        /// </summary>
        public static T Bind<T>(this INancyModule module)
        {
            return (T)ModelBinder.Bind(module.Context, typeof(T));
        }

        /// <summary>Non-generic form: the result binds to whatever type it is assigned to
        /// (`CSala s = this.Bind();`).</summary>
        public static dynamic Bind(this INancyModule module)
        {
            return new BindingTarget(module.Context);
        }

        private sealed class BindingTarget : DynamicObject
        {
            private readonly NancyContext context;
            public BindingTarget(NancyContext context) { this.context = context; }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = ModelBinder.Bind(context, binder.Type);
                return true;
            }
        }
    }

    internal static class ModelBinder
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            // A member that cannot take its JSON value keeps its default instead of failing the whole bind.
            Error = (sender, e) => { if (e.ErrorContext.Member != null && e.CurrentObject != null) e.ErrorContext.Handled = true; },
        };

        public static object Bind(NancyContext context, Type type)
        {
            var request = context.Request;
            object model = null;
            var body = ReadBody(request);
            var contentType = request.Headers.ContentType ?? "";
            bool isForm = contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)
                          || contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase);
            // Every non-form body that is not blank is parsed as JSON with Newtonsoft.Json,
            // whatever its content type. Nancy instead picks a body deserializer by content type,
            // and it has one for XML as well as JSON.
            if (!isForm && !string.IsNullOrWhiteSpace(body))
                model = JsonConvert.DeserializeObject(body, type, Settings);
            if (model == null)
                model = type == typeof(string) ? "" : Activator.CreateInstance(type);

            if (!(model is IEnumerable) && !type.IsPrimitive)
            {
                Overlay(model, request.Form as DynamicDictionary);
                Overlay(model, request.Query as DynamicDictionary);
                Overlay(model, context.Parameters as DynamicDictionary);
            }
            return model;
        }

        private static string ReadBody(Request request)
        {
            var stream = request.Body;
            if (stream == null || !stream.CanRead) return null;
            if (stream.CanSeek) stream.Position = 0;
            var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true);
            var text = reader.ReadToEnd();
            if (stream.CanSeek) stream.Position = 0;
            return text;
        }

        private static void Overlay(object model, DynamicDictionary values)
        {
            if (values == null || values.Count == 0) return;
            var type = model.GetType();
            foreach (var key in values.Keys)
            {
                string text = values[key];
                if (string.IsNullOrEmpty(text)) continue;
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
                var property = type.GetProperty(key, flags);
                if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    object v;
                    if (TryConvert(text, property.PropertyType, out v)) property.SetValue(model, v, null);
                    continue;
                }
                var field = type.GetField(key, flags);
                if (field != null && !field.IsInitOnly)
                {
                    object v;
                    if (TryConvert(text, field.FieldType, out v)) field.SetValue(model, v);
                }
            }
        }

        private static bool TryConvert(string text, Type target, out object value)
        {
            value = null;
            try
            {
                var t = Nullable.GetUnderlyingType(target) ?? target;
                if (t == typeof(string)) value = text;
                else if (t == typeof(int)) value = (int)new DynamicDictionaryValue(text);
                else if (t == typeof(long)) value = (long)new DynamicDictionaryValue(text);
                else if (t == typeof(double)) value = (double)new DynamicDictionaryValue(text);
                else if (t == typeof(decimal)) value = (decimal)new DynamicDictionaryValue(text);
                else if (t == typeof(bool)) value = (bool)new DynamicDictionaryValue(text);
                else if (t == typeof(DateTime)) value = (DateTime)new DynamicDictionaryValue(text);
                else if (t.IsEnum) value = Enum.Parse(t, text, true);
                else
                {
                    var converter = TypeDescriptor.GetConverter(t);
                    if (!converter.CanConvertFrom(typeof(string))) return false;
                    value = converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
