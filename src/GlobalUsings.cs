global using POST.Stores;
