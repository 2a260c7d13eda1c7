/*
 * Reads and writes a GeometryContainer as one JSON object with position, rotation, kind and
 * payload fields. ReadJson loads the whole object first, so the fields may arrive in any order. It
 * then builds the container through the factory that matches kind and sets the placement
 * afterwards. WriteJson emits the same field names, and its kind strings equal the enum's member
 * values so the output can be read back.
 */
using System;
using dotbim;
using AlnoVel.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Speckle.DoubleNumerics;

namespace AlnoVel.Models.IndoorSimulation
{
    /// <summary>
    /// A class to convert the geometry payload a few standard ways.
    /// </summary>
    public class GeometryContainerConverter : JsonConverter
    {
        /// <summary>
        /// One instance is shared by every converter and created once, and it writes rotation in
        /// the same form that the Rotation property's attribute gives it.
        /// </summary>
        private static readonly QuaternionLowercaseConverter quatLowerCaseConverter;

        /// <summary>
        /// The static constructor.
        /// </summary>
        static GeometryContainerConverter()
        {
            quatLowerCaseConverter = new QuaternionLowercaseConverter();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(GeometryContainer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // Kind is parsed through the enum's member values, so "dotbimMesh" becomes DotbimMesh;
            // an "undefined" kind reaches the throwing branch.
            var payloadKind = jsonObject["kind"].ToObject<GeometryContainer.GeometryPayloadCategory>();
            // A missing or null payload gives a container whose wrapper holds null, rather than
            // failing here.
            JToken payloadJson = jsonObject["payload"];
            GeometryContainer container = payloadKind switch
            {
                GeometryContainer.GeometryPayloadCategory.DotbimFile => GeometryContainer.FromDotbimFile(payloadJson?.ToObject<dotbim.File>(serializer)),
                GeometryContainer.GeometryPayloadCategory.DotbimMesh => GeometryContainer.FromDotbimMesh(payloadJson?.ToObject<dotbim.Mesh>(serializer)),
                _ => throw new JsonSerializationException($"Unknown geometry type '{payloadKind}'")
            };
            // The placement is set after construction because the factories take only geometry;
            // the Position read here becomes the Vector3 property through the conversion between
            // the two types.
            container.Position = jsonObject["position"].ToObject<Position>();
            container.Rotation = jsonObject["rotation"].ToObject<Quaternion>();

            return container;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            if (value is not GeometryContainer container)
            {
                throw new JsonSerializationException("Unexpected value type " + value.GetType().FullName + ". Expected " + typeof(GeometryContainer).FullName + ".");
            }

            // Fields are written in the order position, rotation, kind, payload; ReadJson looks
            // them up by name, so reading does not depend on this order.
            writer.WriteStartObject();
            writer.WritePropertyName("position");
            serializer.Serialize(writer, container.Position);
            writer.WritePropertyName("rotation");
            quatLowerCaseConverter.WriteJson(writer, container.Rotation, serializer);

            // Undefined has no payload format, so serializing a container in that category stops
            // with an exception.
            switch (container.Category)
            {
                case GeometryContainer.GeometryPayloadCategory.DotbimFile:
                    dotbim.File file = container.GetPayload<dotbim.File>();
                    writer.WritePropertyName("kind");
                    writer.WriteValue("dotbimFile");
                    writer.WritePropertyName("payload");
                    serializer.Serialize(writer, file);
                    break;

                case GeometryContainer.GeometryPayloadCategory.DotbimMesh:
                    dotbim.Mesh mesh = container.GetPayload<dotbim.Mesh>();
                    writer.WritePropertyName("kind");
                    writer.WriteValue("dotbimMesh");
                    writer.WritePropertyName("payload");
                    serializer.Serialize(writer, mesh);
                    break;

                default:
                    throw new JsonSerializationException($"Unexpected payload format in {nameof(GeometryContainer)} of type {container.Category}.");
            }

            writer.WriteEndObject();
        }
    }
}
