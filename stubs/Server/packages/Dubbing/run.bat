@echo off
rem Dubbing sample package: the start file the project button names
echo Dubbing is running in %~dp0
