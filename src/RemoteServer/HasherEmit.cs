/*
 * Emits, at run time, one hashing method per type, each taking a value of that type and returning
 * an int, and caches them by type so that a record's method can call the methods of its field
 * types. Generate first emits bodies for byte, int, bool, string and sbyte and their nullable
 * forms. It then builds the rPacket method, which calls the cached method of each field's type.
 * Finally it turns that method into a delegate and calls it once with null.
 */
using RemoteServer.Extensibility;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
namespace RemoteServer
{
    public class HasherEmit
    {
        /// <summary>
        /// Filled by GetGenerator; Generate() replaces it with a new dictionary, so methods from an
        /// earlier call are dropped.
        /// </summary>
        private Dictionary<Type, DynamicMethod> generators;

        public HasherEmit Generate()
        {
            this.generators = new Dictionary<Type, DynamicMethod>();

            this.GeneratePrimitive(typeof(byte));
            this.GenerateNullablePrimitive(typeof(Nullable<byte>));
            this.GeneratePrimitive(typeof(int));
            this.GenerateNullablePrimitive(typeof(Nullable<int>));
            this.GeneratePrimitive(typeof(bool));
            this.GenerateNullablePrimitive(typeof(Nullable<bool>));
            this.GeneratePrimitive(typeof(string));
            this.GeneratePrimitive(typeof(sbyte));
            this.GenerateNullablePrimitive(typeof(Nullable<sbyte>));

            this.Generate(typeof(rPacket));

            return null;
        }

        private DynamicMethod GetGenerator(Type type)
        {
            // A type seen before gets its existing method back, so a field type and its own
            // generator share one DynamicMethod.
            if (this.generators.ContainsKey(type))
                return this.generators[type];

            Type[] types = new Type[] { type };
            // The new method returns int, takes one parameter of the given type and is bound to
            // this class's module.
            var method = new DynamicMethod("Hasher+" + type.Name, typeof(int), types, typeof(HasherEmit).Module);
            this.generators.Add(type, method);
            return method;
        }

        private void GenerateNullablePrimitive(Type type)
        {
            var method = this.GetGenerator(type);
            var hasher = method.GetILGenerator();

            // value
            MethodInfo has = type.GetMethod("get_HasValue");
            MethodInfo val = type.GetMethod("get_Value");
            // The parameterless GetHashCode of the underlying type, e.g. Int32.GetHashCode for
            // Nullable<int>.
            MethodInfo hash = val.ReturnType.GetMethod("GetHashCode", Type.EmptyTypes);
            Label noValue = hasher.DefineLabel();
            LocalBuilder value = hasher.DeclareLocal(val.ReturnType);

            // Nullable is a struct, so its getters need the argument's address rather than its
            // value (a byte operand, as the short form takes).
            hasher.Emit(OpCodes.Ldarga_S, (byte)0);
            hasher.Emit(OpCodes.Call, has);
            hasher.Emit(OpCodes.Brfalse_S, noValue);
            // A present value gives 391 plus the value's hash, so Nullable<int> 5 gives 391 + 5 =
            // 396; an empty one gives 0.
            hasher.Emit(OpCodes.Ldc_I4, 0x187);
            hasher.Emit(OpCodes.Ldarga_S, (byte)0);
            hasher.Emit(OpCodes.Call, val);
            hasher.Emit(OpCodes.Stloc_0);
            // GetHashCode of the value's own type, called on the local's address.
            hasher.Emit(OpCodes.Ldloca, value);
            hasher.Emit(OpCodes.Call, hash);
            hasher.Emit(OpCodes.Add);
            hasher.Emit(OpCodes.Ret);
            hasher.MarkLabel(noValue);

            // empty
            hasher.Emit(OpCodes.Ldc_I4_0);
            hasher.Emit(OpCodes.Ret);
        }

        private void GeneratePrimitive(Type type)
        {
            var method = this.GetGenerator(type);
            var hasher = method.GetILGenerator();

            // value
            MethodInfo hash = type.GetMethod("GetHashCode", Type.EmptyTypes);
            Label noValue = hasher.DefineLabel();
            hasher.Emit(OpCodes.Ldarg_0);
            // A zero, false or null argument jumps straight to returning 0. So int 0 and false
            // hash to 0, while int 5 gives 396 and true gives 391 + 1 = 392.
            hasher.Emit(OpCodes.Brfalse_S, noValue);
            hasher.Emit(OpCodes.Ldc_I4, 0x187);
            // Through the argument's address, constrained to its type: valid for a value type
            // (int, bool...) as for a reference type (string).
            hasher.Emit(OpCodes.Ldarga_S, (byte)0);
            hasher.Emit(OpCodes.Constrained, type);
            hasher.Emit(OpCodes.Callvirt, hash);
            hasher.Emit(OpCodes.Add);
            hasher.Emit(OpCodes.Ret);
            hasher.MarkLabel(noValue);

            // empty
            hasher.Emit(OpCodes.Ldc_I4_0);
            hasher.Emit(OpCodes.Ret);
        }

        private void Generate(Type type)
        {
            var method = this.GetGenerator(type);
            var hasher = method.GetILGenerator();

            // empty
            Label notEmpty = hasher.DefineLabel();
            // Pushes a 0 and then whether the argument equals null; Brtrue jumps on the null case,
            // which returns that 0.
            hasher.Emit(OpCodes.Ldc_I4_0);
            hasher.Emit(OpCodes.Ldarg_0);
            hasher.Emit(OpCodes.Ldnull);
            hasher.Emit(OpCodes.Ceq);
            hasher.Emit(OpCodes.Brtrue, notEmpty);

            // The 0 stays on the stack only for the null branch, so both reach the label with one
            // value.
            hasher.Emit(OpCodes.Pop);
            // A non-null value starts at 17, and for each field the total is multiplied by 23 and
            // the field's hash added. Two fields a and b give (17 * 23 + h(a)) * 23 + h(b).
            hasher.Emit(OpCodes.Ldc_I4_S, (sbyte)0x11);
            foreach (System.Reflection.FieldInfo field in type.GetFields())
            {
                hasher.Emit(OpCodes.Ldc_I4_S, (sbyte)0x17);
                hasher.Emit(OpCodes.Mul);
                hasher.Emit(OpCodes.Ldarg_0);
                hasher.Emit(OpCodes.Ldfld, field);
                hasher.Emit(OpCodes.Call, GetGenerator(field.FieldType));
                hasher.Emit(OpCodes.Add);
            }
            hasher.MarkLabel(notEmpty);
            hasher.Emit(OpCodes.Ret);

            // CreateDelegate completes the method, after which no more IL can be added; the call
            // with null takes the null branch and returns 0.
            var hash = (Func<rPacket, int>)method.CreateDelegate(typeof(Func<rPacket, int>));
            hash(null);
        }
    }
}   
