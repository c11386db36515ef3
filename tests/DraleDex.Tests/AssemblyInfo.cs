// Some tests set process-wide state (Flags.IsGalvavio, the core checker's API address): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
