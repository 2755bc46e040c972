// The program's services live in SimpleIoc.Default, which the tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
