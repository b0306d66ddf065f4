namespace Solvario
{
   /// <summary>
   /// TYPE is a class with static information about given type
   /// </summary>
   public static class TYPE<T>
   {
      /// <summary>
      /// Checks if typeof(T) is nullable and if value is null or not null and of type T.
      /// This can be used on general T so it solves the typical readback problem
      /// in general generic programs.
      /// </summary>
      public static bool IsCompatible(object value)
      {
         // Null fits a reference T or a Nullable<T> value type.
         // Any other value type rejects null.
         return value == null && ( !typeof( T ).IsValueType || System.Nullable.GetUnderlyingType( typeof( T ) ) != null ) || value is T;
      }

      /// <summary>
      /// A shared empty array of T.
      /// </summary>
      public readonly static T[] EmptyArray = new T[0];
   }
}
