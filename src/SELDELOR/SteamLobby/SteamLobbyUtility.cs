/*
 * Turns messages into bytes and back with BinaryFormatter, and converts Steam image handles into
 * Unity textures. Deserialization goes through a binder that resolves only some types: value
 * types, strings, SteamMessage types, arrays of these, and List, Dictionary, KeyValuePair and
 * core-library equality-comparer generics over them. Any other type throws, and DeserializeMessage
 * catches that and logs it. Both serializer methods log failures and return null instead of
 * throwing.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;
using SELDELOR.SteamNet;
using System.IO;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace SELDELOR.SteamLobby{
	public class SteamLobbyUtility {

		public delegate void DelTex2D(Texture2D data);		

		internal sealed class SteamMessageBinder : SerializationBinder {
			public override Type BindToType(string assemblyName, string typeName){
				// An unresolvable name gives null, which is rejected the same way as a disallowed
				// type.
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if(type == null || !IsAllowed(type)){
					throw new SerializationException("Type not allowed in lobby message: " + typeName);
				}
				return type;
			}

			private static bool IsAllowed(Type type){
				if(type.IsArray){
					// Arrays are judged by their element type, recursively, so nested arrays
					// unwrap to the innermost element.
					return IsAllowed(type.GetElementType());
				}
				if(type.IsGenericType){
					Type definition = type.GetGenericTypeDefinition();
					bool knownCollection = definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>);
					// Lets core-library comparer types ending in EqualityComparer`1 through, so
					// the comparer stored with a serialized Dictionary can resolve.
					bool defaultComparer = definition.Assembly == typeof(object).Assembly && definition.Namespace == "System.Collections.Generic" && definition.Name.EndsWith("EqualityComparer`1");
					if(!knownCollection && !defaultComparer){
						return false;
					}
					// Every generic argument must pass too, e.g. Dictionary<string, List<int>>
					// passes only because string, List<int> and int each do.
					foreach(Type argument in type.GetGenericArguments()){
						if(!IsAllowed(argument)){
							return false;
						}
					}
					return true;
				}
				// Leaf rule for non-generic types: any struct, a string, or SteamMessage or a
				// subclass.
				return type.IsValueType || type == typeof(string) || typeof(SteamMessage).IsAssignableFrom(type);
			}
		}

		public static byte[] Serialize<T>(T obj) {
            byte[] returnValue = null;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, obj);
                    returnValue = stream.ToArray();
                    stream.Close();
                }

            }
            catch (Exception e)
            {
                Debug.LogError("Serialize failed on type" + obj.ToString() + " with error:" + e.ToString());
            }

            return returnValue;
		}
		
		public static T DeserializeMessage<T>(byte[] input) where T : SteamMessage{
			T returnValue = default(T);
            try
            {
                using (MemoryStream stream = new MemoryStream(input))
                {
					IFormatter formatter = new BinaryFormatter();
					formatter.Binder = new SteamMessageBinder();
					returnValue = (T)formatter.Deserialize(stream);
					stream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("DeserializeMessage failed with error:" + e.ToString());
            }
			return returnValue;
		}

		public static Texture2D GetSteamImageAsTexture2D(int iImage) {
			Texture2D ret = null;
			uint ImageWidth;
			uint ImageHeight;
			bool bIsValid = SteamUtils.GetImageSize(iImage, out ImageWidth, out ImageHeight);

			if (bIsValid) {
				// Four bytes per pixel for RGBA, so a 64x64 image needs 16384 bytes.
				byte[] Image = new byte[ImageWidth * ImageHeight * 4];
				
				bIsValid = SteamUtils.GetImageRGBA(iImage, Image, (int)(ImageWidth * ImageHeight * 4));
				if (bIsValid) {
					// Uses RGBA32 with no mipmaps, so the raw buffer must match width*height*4
					// exactly for LoadRawTextureData; the last argument asks for a linear texture.
					ret = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, true);
					ret.LoadRawTextureData(Image);
					// Apply uploads the loaded pixels to the GPU; without it the texture would not
					// show the new data.
					ret.Apply();
				}
			}
			
			return ret;
		}
	}
}
