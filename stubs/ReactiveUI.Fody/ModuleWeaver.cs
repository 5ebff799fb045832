// Stand-in for the ReactiveUI.Fody package, written for this project.
// Turns the setter of every [Reactive] auto-property into
//     this.RaiseAndSetIfChanged(ref <Name>k__BackingField, value, "Name");
// Properties without a compiler backing field (hand-written accessors) are left alone.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    /// <summary>
    /// Only [Reactive] setters are rewritten here. ReactiveUI.Fody also weaves
    /// [ObservableAsProperty] getters, which this stub leaves untouched.
    /// </summary>
    public override void Execute()
    {
        var raiseAndSet = ModuleDefinition.ImportReference(
            FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods
                .Single(m => m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4));

        foreach (var type in ModuleDefinition.GetTypes())
        {
            foreach (var property in type.Properties)
            {
                if (!property.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute"))
                {
                    continue;
                }

                var field = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (property.SetMethod == null || property.SetMethod.IsStatic || field == null)
                {
                    WriteInfo($"[Reactive] {type.FullName}.{property.Name} is not an instance auto-property with a setter; left as is.");
                    continue;
                }

                // In a generic class the field and TObj must refer to the class's own generic instance.
                TypeReference self = type;
                FieldReference fieldRef = field;
                if (type.HasGenericParameters)
                {
                    var instance = new GenericInstanceType(type);
                    foreach (var parameter in type.GenericParameters)
                    {
                        instance.GenericArguments.Add(parameter);
                    }

                    self = instance;
                    fieldRef = new FieldReference(field.Name, field.FieldType, instance);
                }

                var call = new GenericInstanceMethod(raiseAndSet);
                call.GenericArguments.Add(self);
                call.GenericArguments.Add(property.PropertyType);

                var setter = property.SetMethod;
                setter.Body.Instructions.Clear();
                setter.Body.ExceptionHandlers.Clear();
                setter.DebugInformation.SequencePoints.Clear();
                var il = setter.Body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, fieldRef);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
            }
        }
    }
}
