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
         // Null fits only a reference T; for a Nullable<T> value type it gives false, since
         // IsValueType is true.
         return value == null && !typeof( T ).IsValueType || value is T;
      }

      /// <summary>
      /// A shared empty array of T.
      /// </summary>
      public readonly static T[] EmptyArray = new T[0];
   }
}
