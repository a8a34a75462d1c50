using Xunit;

// The programs under test work in the current folder (config.xml, serial.xml, replay/ ...):
// tests that change it must not run beside the others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
