/// <summary>
/// A step run after loading: answers whether it succeeded.
/// </summary>
public delegate bool PostLoadingAction();
