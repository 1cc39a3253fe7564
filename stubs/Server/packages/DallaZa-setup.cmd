@echo off
rem Installer of the update offered by the back-end stand-in: it points to the sources to build.
echo DallaZa update: build and start it with  dotnet run --project src/DallaZa.csproj
pause
